/*
 * Holds a table of frequency segments, each row bounded by Start and Stop columns with one double
 * column per device parameter, and checks it against a device description and a chosen frequency
 * range. CheckParameterTableConsistency adds missing parameter columns, rechecks existing cells,
 * replaces rejected values with the nearest allowed one and ends with the NaN check in
 * CheckCriticalParameters. CheckParamsvsFR first runs CheckParamsFI, which requires well-formed,
 * non-overlapping, gap-free segments, then looks for rows reaching the range's start and stop.
 * GetValueForFrequency reads one column for the segment containing a frequency. A double NaN marks
 * an unset cell throughout.
 */
using System;
using System.Data;
using System.Resources;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;
using Daltalix.Plugins;
using log4net;
using Daltalix.Common;

namespace Daltalix.Measurement.Settings
{
    public class Params
    {
        /// <summary>
        /// Column names for the segment number and the frequency bounds. GetIndexesOfValidColumns
        /// keeps these columns and GetParameterColumns skips them. The Start and Stop names are
        /// also placed directly into DataTable.Select filter strings.
        /// </summary>
        public static readonly string SEGMENT_COL = "#";
        public static readonly string FREQSTART_COL = "Start";
        public static readonly string FREQSTOP_COL = "Stop";
        protected string file;
        protected string dir;
        protected XDataTable data;
        protected string name;
        /// <summary>
        /// Backing fields for Locked and Critical. No other logic in this class reads them, and
        /// neither SetEqualTo nor Clone copies them.
        /// </summary>
        private bool blocked;
        private bool critical;

        /// <summary>
        /// Localized message texts used by every check that reports to the user. The constructor
        /// loads them, so each instance has them before any check runs.
        /// </summary>
        private ResourceManager datalrs;


        /// <summary>
        /// Passing null makes the other constructor build the table through the virtual
        /// CreateDefaultDataTable.
        /// </summary>
        public Params() : this((XDataTable)null)
        {
        }

        public Params(XDataTable table)
        {
            // CreateDefaultDataTable is virtual and is called from this constructor. An override
            // therefore runs before a derived class's constructor body has set that class's own
            // fields.
            if (table == null)
            {
                data = CreateDefaultDataTable();
            }
            else
            {
                this.data = table;
            }
            // Defaults for a new parameter set: file "default.par", with an empty directory and
            // name.
            this.file = "default.par";
            this.dir = "";
            name = "";

            datalrs = Loader.getLanguageResource();
        }

        public bool Locked
        {
            get { return blocked; }
            set { blocked = value; }
        }

        public bool Critical
        {
            get { return critical; }
            set { critical = value; }
        }

        public string File
        {
            get { return file; }
            set { file = value; }
        }

        public string Dir
        {
            get { return dir; }
            set { dir = value; }
        }

        public XDataTable Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// The getter replaces a stored null with "", so Name never returns null even after being
        /// set to null.
        /// </summary>
        public string Name
        {
            get
            {
                if (name == null)
                {
                    name = "";
                }
                return name;
            }
            set { name = value; }
        }

        /// <summary>
        /// The table is shared by reference, not copied. After this call both objects edit the same
        /// rows, unlike Clone. A null source leaves this object unchanged.
        /// </summary>
        public virtual void SetEqualTo(Params source)
        {
            //set content of this parameter object equal to source
            if (source != null)
            {
                this.File = source.File;
                this.Dir = source.Dir;
                this.Data = source.Data;
                this.Name = source.Name;
            }
        }

        /// <summary>
        /// This implementation always creates a plain Params. The new object first gets a default
        /// table, which is then replaced by the copy from Utility.DeepCloneXml, or by null. Strings
        /// are duplicated with String.Copy. Locked and Critical keep their default false.
        /// </summary>
        public virtual Object Clone()
        {
            Params clone = new Params();
            if (this.File != null)
            {
                clone.File = String.Copy(this.File);
            }
            else
            {
                clone.File = null;
            }
            if (this.Dir != null)
            {
                clone.Dir = String.Copy(this.Dir);
            }
            else
            {
                clone.Dir = null;
            }
            if (this.Data != null)
            {
                clone.Data = Daltalix.Common.Utility.DeepCloneXml(this.Data);
            }
            else
            {
                clone.Data = null;
            }
            if (this.Name != null)
            {
                clone.Name = String.Copy(this.Name);
            }
            else
            {
                clone.Name = null;
            }
            return clone;
        }

        protected virtual XDataTable CreateDefaultDataTable()
        {
            return new XDataTable("Params");
        }

        /// <summary>
        /// A null description returns false without touching the table. Column names are gathered
        /// once, before any parameter is handled. A parameter with no column gets a new double
        /// column whose cells all start as NaN. Those NaN cells then make the final
        /// CheckCriticalParameters call report missing values and return false.
        /// </summary>
        public bool CheckParameterTableConsistency(XmlElement deviceDesc) 
        {
            DeviceDescriptionWrapper device_description_wrap = null;
            if (deviceDesc == null)
            {
                return false; 
            }
            string message = string.Empty;
            device_description_wrap = new DeviceDescriptionWrapper(deviceDesc);
            List<SettingsParameterWrapper> param_list = GetListOfParameters(device_description_wrap);
            List<string> valid_touchable_columns = new List<string>();
            foreach(DataColumn col in data.Columns)
            {
                valid_touchable_columns.Add(col.ColumnName);
            }
            foreach (SettingsParameterWrapper param in param_list)
            {
                if (param.Value.Equals("ParameterFile"))
                {
                    if(!valid_touchable_columns.Contains(param.Name))
                    {
                        // The new column's caption carries the parameter's basic unit, as produced
                        // by UnitConversion.GetBasicUnit, in brackets.
                        data.Columns.Add(CreateColumn(param.Name, UnitConversion.GetBasicUnit(param.Unit)));
                    }
                    else
                    {
                        DataColumn col = (DataColumn)data.Columns[param.Name];
                        // Cells hold bare numbers. The caption unit is appended to rebuild a value
                        // string, e.g. 10 in a "Power[dBm]" column gives "10dBm". A caption
                        // without brackets makes GetUnit return null, which concatenates as an
                        // empty string.
                        string unit = GetUnit(col.Caption);
                        string content = string.Empty;
                        // Builds a hint of allowed values and range. If GetValuesAsString returns
                        // "a" and Min and Max are 0 and 5, the hint is "{a} | <0; 5>". The hint is
                        // stored as the column error on each cell that passes the check or gets a
                        // replacement value.
                        string val = param.GetValuesAsString();
                        if (val != string.Empty)
                        {
                            content = "{" + val + "}"; 
                        }
                        if (param.Min != null && param.Max != null)
                        {
                            content = content + " | <" + param.Min + "; " + param.Max + ">";
                        }
                        foreach (DataRow row in this.Data.Rows)
                        {
                            string val_string = row[col].ToString() + unit;
                            try
                            {
                                // If the value in the cell cannot be converted to a value with the new unit, an exception is thrown.
                                // If the value with the new unit does not match to the min/max, an exception will be throw.
                                SettingsParameterWrapper param_copy = (SettingsParameterWrapper)param.Clone();
                                // Double.Equals, unlike ==, treats NaN as equal to NaN. Unset
                                // cells are therefore not assigned to the copy and only receive
                                // the hint. Assigning to a clone keeps the shared param object
                                // unchanged.
                                if (!row[col].Equals(double.NaN))
                                {
                                    param_copy.Value = val_string;
                                }
                                row.SetColumnError(col, content); 
                            }
                            catch (Exception e)
                            {
                                // The rejected cell is replaced by the nearest listed value in
                                // basic units. If there is none, the cell becomes NaN and keeps
                                // the exception text as its error, which later fails
                                // CheckCriticalParameters.
                                double val_double = SelectValidValue(val_string, param);
                                row[col] = val_double;
                                if (row[col].Equals(double.NaN))
                                {
                                    row.SetColumnError(col, e.Message);
                                }
                                else
                                {
                                    /* Cell value cannot be converted to the value with the new unit, it is converted to a valid value according to predefined rules */

                              	    message = message + Environment.NewLine + param.Name + ": " + val_double.ToString() + " " + unit;
                                    row.SetColumnError(col, content);
                                }
                            }
                        }
                    }
                }
            }
            // All automatic replacements are shown in one info message, one parameter per line.
            if (message != string.Empty)
            {
                Daltalix.Common.Messages.Info(datalrs.GetString("infoAutoSetValuesInParameters") + message);
            }
            // Only unset cells decide the result. Cells replaced automatically do not make this
            // method return false.
            return CheckCriticalParameters();
        }
        
        // Select a valid value according to the predefined rules.
        #region Private methods: helper methods for CheckParameterTableConsistency
        private double SelectValidValue(string val, SettingsParameterWrapper param)
        {
            double val_selected = double.NaN;
            if (val == null || param == null)
            {
                return val_selected;
            }
            try
            {
                UnitConversion conv = new UnitConversion();
                double val_basic = conv.ConvertToBasicUnit(val);

                List<double> values = new List<double>();
                List<double> diff_values = new List<double>();
                if (param.Values != null)
                {
                    foreach (string single_val in param.Values)
                    {
                        if (Utility.IsPredefinedXMLParameterValue(single_val))
                        {
                            continue;
                        }
                        double val_temp = conv.ConvertToBasicUnit(single_val);
                        double diff_val = Math.Abs(val_basic - val_temp);
                        diff_values.Add(diff_val);
                        values.Add(val_temp);
                    }
                }
                double[] partner_array = values.ToArray();
                double[] key_array = diff_values.ToArray();
                Array.Sort(key_array, partner_array);
                if (partner_array.Length > 0)
                {
                    val_selected = partner_array[0];
                }
            }
            catch (Exception e)
            {
                Messages.Error("Mearurement.Params.SelectValidValue: " + e.Message);
                return val_selected;
            }
            return val_selected;
        }
        #endregion

        /// <summary>
        /// A null wrapper makes GetIndexesOfValidColumns return null, and nothing is removed. If
        /// the device has no ParameterFile parameters, the index list is empty, so every column is
        /// removed, including #, Start and Stop, and the rows are then cleared.
        /// </summary>
        public void RemoveInvalidParametersForDevice(DeviceDescriptionWrapper deviceDescWrapped)
        {
            //remove all columns that are not supported by the selected hardware
            List<int> valid_columns = GetIndexesOfValidColumns(deviceDescWrapped);
            List<DataColumn> invalid_columns = null;

            if (valid_columns != null)
            {
                // Columns are collected first and removed in a second loop, because changing
                // Columns while enumerating it throws InvalidOperationException.
                invalid_columns = new List<DataColumn>();

                foreach (DataColumn col in this.Data.Columns)
                {
                    if (valid_columns.Contains(this.Data.Columns.IndexOf(col)))
                    {
                        continue;
                    }
                    invalid_columns.Add(col);
                }

                //remove all invalid columns
                foreach (DataColumn col in invalid_columns)
                {
                    this.Data.Columns.Remove(col);
                }

                if (this.Data.Columns.Count == 0)
                {
                    this.Data.Rows.Clear();
                }
            }
        }

        /// <summary>checks that the values of all columns are filled in for all rows</summary>
        private bool CheckCriticalParameters()
        {
            int index = 0;
            if (Data != null)
            {
                foreach (DataRow row in Data.Rows)
                {
                    while (index < Data.Columns.Count)
                    {
                        if (row[index].Equals(double.NaN))
                        {
                            Daltalix.Common.Messages.Info(datalrs.GetString("errFillMissingValues"));
                            return false;
                        }
                        index++;
                    }
                    index = 0;
                }
            }
            return true;
        }

        /// <summary>checks whether the parameter table covers the selected frequency range</summary>
        public bool CheckParamsvsFR(XmlElement fr)
        {
            double start;
            double stop;
            string sort;
            string filter; 
            if (fr == null)
            {
                return false;
            }
            else
            {
                if (CheckParamsFI() == false)
                    return false;
                try
                {
                    FrequencyRangeWrapper range = new FrequencyRangeWrapper(fr);
                    start = range.Start;
                    stop = range.Stop;
                }
                catch (Exception e)
                {
                    // A range whose start or stop cannot be read is logged and reported as a range
                    // mismatch.
                    Log.log.Error("Can't get start/stop frequency from XML: " + e.Message);
                    Messages.Error(datalrs.GetString("errFRvsParams") + ": " + Name);
                    return false;
                }
                sort = FREQSTART_COL +" ASC";
                filter = FREQSTART_COL +" <= " + Daltalix.Common.Utility.DoubleToString(start);

                DataRow[] foundRows = (DataRow[])data.Select(filter,sort);

                sort = FREQSTOP_COL + " DESC";
                filter = FREQSTOP_COL +" >= " + Daltalix.Common.Utility.DoubleToString(stop);
                
                DataRow[] foundRows2 = (DataRow[])data.Select(filter,sort);
                
                if(foundRows.Length != 0 && foundRows2.Length != 0)
                {
                    return true;
                }
                else
                {
                    Daltalix.Common.Messages.Error(datalrs.GetString("errFRvsParams") + ": " + Name);
                    return false;
                }
            }
        }

        /// <summary>
        /// Bounds and item are converted to basic units and formatted with the invariant culture,
        /// so the Select expression gets "." as its decimal separator. Unlike CheckParamsvsFR, a
        /// single row must span the whole interval and hold exactly the item value in col_name. A
        /// null pair or column name returns false without a message.
        /// </summary>
        public bool CheckParamsForSpecificItem(ValuesPair pair, string col_name)
        {
            if (pair == null || col_name == null)
            {
                return false;
            }
            double start;
            double stop;
            double item;
            string start_string;
            string stop_string;
            string item_string;

            UnitConversion con = new UnitConversion();
            start = con.ConvertToBasicUnit(pair.A, pair.UnitA);
            stop = con.ConvertToBasicUnit(pair.B, pair.UnitB);
            item = con.ConvertToBasicUnit(pair.C, pair.UnitC);

            start_string = start.ToString(CultureInfo.InvariantCulture.NumberFormat);
            stop_string = stop.ToString(CultureInfo.InvariantCulture.NumberFormat);
            item_string = item.ToString(CultureInfo.InvariantCulture.NumberFormat);
            string condition = FREQSTART_COL + " <= " + start_string + " AND " 
                + FREQSTOP_COL + " >= " + stop_string + " AND " 
                + col_name + " = " + item_string;
            if (data.Select(condition).Length == 0)
            {
                Messages.Error(datalrs.GetString("errFRvsParams") + ": " + Name);
                return false;
            }
            return true;

        }

        /// <summary>checks the following conditions:
        /// 1) there are no overlapping rows (=frequency ranges)
        /// 2) there are no missing rows (check continually increasing frequency ranges)
        /// </summary>
        public bool CheckParamsFI()
        {
            string sort;
            //compare start of param row i with all remaining param rows i+1,...,PARAM_COUNT
            int i;
            int j;
            double istart;
            double istop;
            double jstart;
            double jstop;
            int k;
            DataRow[] test = null;

            if (Data == null)
            {
                return true;
            }
            for (i = 0; i < Data.Rows.Count; i++)
            {
                DataRow iRow = Data.Rows[i];
                istart = (double)iRow[FREQSTART_COL];
                istop = (double)iRow[FREQSTOP_COL];
                if (istop <= istart)
                {
                    Messages.Error(datalrs.GetString("errStartStop1") + " #" + (i + 1) + ": " + Name);
                    return false;
                }
                for (j = i + 1; j < Data.Rows.Count; j++)
                {
                    DataRow jRow = Data.Rows[j];
                    jstart = (double)jRow[FREQSTART_COL];
                    jstop = (double)jRow[FREQSTOP_COL];
                    if (jstop <= jstart)
                    {
                        Messages.Error(datalrs.GetString("errStartStop1") + " #" + (j + 1) + ": " + Name);
                        return false;
                    }
                    //check for overlapping cases (four possible cases --> 4 conditions)
                    if (jstart < istop && jstart > istart)
                    {
                        Messages.Error(datalrs.GetString("errFROverlap") + " #" + (i + 1) + " - #" + (j + 1) + ": " + Name);
                        return false;
                    }
                    if (jstop > istart && jstop < istop)
                    {
                        Messages.Error(datalrs.GetString("errFROverlap") + " #" + (i + 1) + " - #" + (j + 1) + ": " + Name);
                        return false;
                    }
                    if (istart < jstop && istart > jstart)
                    {
                        Messages.Error(datalrs.GetString("errFROverlap") + " #" + (i + 1) + " - #" + (j + 1) + ": " + Name);
                        return false;
                    }
                    if (istop > jstart && istop < jstop)
                    {
                        Messages.Error(datalrs.GetString("errFROverlap") + " #" + (i + 1) + " - #" + (j + 1) + ": " + Name);
                        return false;
                    }
                }
            }
            //3) check for continuous freq ranges (find previous stop freq range ->
            //   current start freq range has to be the same ---> automatic overlap
            //   check not necessary)
            sort = FREQSTART_COL + " ASC";
            // Select with a null filter returns all rows ordered by Start. Zero or one row is
            // trivially continuous.
            test = (DataRow[])Data.Select(null, sort);
            if (test == null || test.Length <= 1)
            {
                return true;
            }
            //sorted
            k = 1;
            while (k < test.Length)
            {
                //look for misssing rows
                double currStart = (double)test[k][FREQSTART_COL];
                double prevStop = (double)test[k - 1][FREQSTOP_COL];
                // The comparison is exact, so each start must equal the previous stop bit for bit.
                // The printed k is the 0-based sorted position of the mismatching row, which is
                // the 1-based position of the row before it.
                if (currStart != prevStop)
                {
                    Messages.Error(datalrs.GetString("errFINotContinuous") + " #" + k + ": " + Name);
                    return false;
                }
                k++;
            }
            return true;
        }

        /// <summary>
        /// Returns the text before the first "[", trimmed, e.g. "Power [dBm]" gives "Power".
        /// Without "[" the input is returned untrimmed.
        /// </summary>
        public static string TrimUnit(string str)
        {
            string temp;
            if (str == null)
                return null;
            int startIndex = str.IndexOf("[");
            if (startIndex == -1)
            {
                return str;
            }
            temp = str.Substring(0, startIndex).Trim();
            return temp;
        }
        /// <summary>
        /// Returns the trimmed text between the first "[" and the first "]", e.g. "Power [dBm]"
        /// gives "dBm". It returns null if either bracket is missing. If "]" comes before "[", the
        /// Substring length is negative and the call throws.
        /// </summary>
        public static string GetUnit(string str)
        {
            string temp;
            int startIndex = -1,
                endIndex;
            if (str == null)
                return null;
            startIndex = str.IndexOf("[");
            endIndex = str.IndexOf("]");
            if (startIndex != -1 && endIndex != -1)
            {
                temp = str.Substring(startIndex + 1, endIndex - startIndex - 1).Trim();
                return temp;
            }
            return null;
        }

        /// <summary>
        /// Wraps the element and delegates to the overload below. A null element gives null.
        /// </summary>
        public List<int> GetIndexesOfValidColumns(XmlElement deviceDesc)
        {
            if (deviceDesc == null)
            {
                return null;
            }
            DeviceDescriptionWrapper devDescWrapped = new DeviceDescriptionWrapper(deviceDesc);
            return GetIndexesOfValidColumns(devDescWrapped);
        }

         /// <summary>
         /// Returns positions in data.Columns, in column order. Example: columns #, Start, Stop,
         /// Gain, Old with device parameter Gain give 0, 1, 2, 3. When the device has no
         /// ParameterFile parameters the list is empty, so even the three fixed columns are not
         /// kept.
         /// </summary>
         public List<int> GetIndexesOfValidColumns(DeviceDescriptionWrapper deviceDescWrapped)
        {
            if (deviceDescWrapped == null)
            {
                return null;
            }

            List<int> indexes = new List<int>();
            List<SettingsParameterWrapper> EditableParameters = GetListOfParameters(deviceDescWrapped);
            if (EditableParameters.Count > 0)
            {
                List<string> validParameters = new List<string>();
                foreach(SettingsParameterWrapper param in EditableParameters)
                {
                    validParameters.Add(param.Name);
                }

                int columnIndex = 0;

                foreach (DataColumn col in data.Columns)
                {
                    if (validParameters.Contains(col.ColumnName))
                    {
                        indexes.Add(columnIndex);
                    }
                    else if (col.ColumnName.Equals(SEGMENT_COL) ||
                        col.ColumnName.Equals(FREQSTART_COL) ||
                        col.ColumnName.Equals(FREQSTOP_COL))
                    {
                        indexes.Add(columnIndex);
                        //always visible
                    }
                    columnIndex++;
                }                
            }
            return indexes;
        }
        /// <summary>
        /// Returns new, unattached columns copying only name, caption, type and default value, so
        /// they can be added to another table. The three fixed columns are left out.
        /// </summary>
        public DataColumn[] GetParameterColumns()
        {
            List<DataColumn> cols = new List<DataColumn>();
            DataColumn col = null;

            if (data != null)
            {
                foreach (DataColumn data_col in data.Columns)
                {
                    col = new DataColumn();
                    col.ColumnName = data_col.ColumnName; 
                    col.Caption = data_col.Caption;
                    col.DataType = data_col.DataType;
                    col.DefaultValue = data_col.DefaultValue;
                    if (data_col.ColumnName == SEGMENT_COL)
                    {                        
                        continue;   
                    }
                    if (data_col.ColumnName == FREQSTART_COL)
                    {
                        continue;
                    }
                    if (data_col.ColumnName == FREQSTOP_COL)
                    {
                        continue;
                    }
                    cols.Add(col);
                }
            }
            return cols.ToArray();
        }

        /// <summary>
        /// Creates a double column with caption "name[unit]", e.g. "Gain[dB]", which GetUnit and
        /// TrimUnit read back. The NaN default marks unset cells. A null unit gives empty brackets.
        /// </summary>
        private DataColumn CreateColumn ( string name , string unit)
        {
            if (unit == null)
            {
                unit = "";
            }
            DataColumn col = new DataColumn(name, typeof(double));
            col.Caption = name + "[" + unit + "]";
            col.DefaultValue = double.NaN;
            return col;
        }

        /// <summary>
        /// Keeps only the editable parameters whose Value is "ParameterFile". Callers in this class
        /// pass a non-null wrapper.
        /// </summary>
        public List<SettingsParameterWrapper> GetListOfParameters(DeviceDescriptionWrapper deviceDesc)
        {
            List<SettingsParameterWrapper> EditableParameters = new List<SettingsParameterWrapper>();

            foreach (SettingsParameterWrapper p in deviceDesc.EditableParameters)
            {
                 if(p.Value.Equals("ParameterFile"))
                 {
                     EditableParameters.Add(p);
                 }
            }
            return EditableParameters;
        }

        /// <summary>
        /// Searches the entries, and returns a value converted into the requested format. 
        /// Format is defined by the name of the column (@colname) and the unit is taken from 
        /// the column's caption plus an optional string @addUnit.
        /// </summary>
        /// <param name="freqString">Frequency string to search.</param>
        /// <param name="colname">Name of the column to return.</param>
        /// <param name="addUnit">Optional unit addition.</param>
        /// <returns>Entry from the requested column corresponding to the searched frequency.</returns>
        public object GetValueForFrequency(string freqString, string colname, bool addUnit)
        {
            double freq = 0.0;
            // Parses with the current culture. NumberStyles.Number allows a sign, group separators
            // and decimals but not exponents, so "1e6" is rejected with an exception.
            if (!Double.TryParse(freqString, NumberStyles.Number, CultureInfo.CurrentCulture.NumberFormat, out freq))
                throw new Exception(freqString + " " + datalrs.GetString("errHzValue"));

            return GetValueForFrequency(freq, colname, addUnit);
        }

        /// <summary>
        /// Searches the entries, and returns a value converted into the requested format. 
        /// Format is defined by the name of the column (@colname) and the unit is taken from 
        /// the column's caption plus an optional string @addUnit.
        /// </summary>
        /// <param name="freq">Frequency value to search.</param>
        /// <param name="colname">Name of the column to return.</param>
        /// <param name="addUnit">Is a unit on addition necessary?</param>
        /// <param name="forwardSearch">Search direction: From the head?</param>
        /// <returns>Entry from the requested column corresponding to the searched frequency.</returns>
        public object GetValueForFrequency(double freq, string colname, bool addUnit, bool forwardSearch=true)
        {
            // Each segment's bounds count as inside the segment. Forward search returns the first
            // matching row in table order, and backward search returns the last. With rows 1–10
            // and 10–20 and freq 10, forward gives the first row and backward the second. A NaN
            // cell is returned as-is.
            object value = null;

            if (data == null)
                throw new Exception("Parameter Table is null");

            if (colname == null)
                throw new Exception("Column name is null");

            if (!data.Columns.Contains(FREQSTART_COL))
                throw new Exception("Column " + FREQSTART_COL + " is missing in the table " + data.TableName);
            if (!data.Columns.Contains(FREQSTOP_COL))
                throw new Exception("Column " + FREQSTOP_COL + " is missing in the table " + data.TableName);
            if (!data.Columns.Contains(colname))
                throw new Exception("Column " + colname + " is missing in the table " + data.TableName);

            int rowindex;
            DataRow row = null;
            double start = 0.0;
            double stop = 0.0;
            string unit = null;
            if (forwardSearch)
            {
                //search forward for the first match
                foreach (DataRow rowtemp in data.Rows)
                {
                    start = (double)rowtemp[FREQSTART_COL];
                    stop = (double)rowtemp[FREQSTOP_COL];
                    if (!(start <= freq))
                        continue;
                    if (!(freq <= stop))
                        continue;
                    // With addUnit the result is a string such as "5dB". A caption without a unit
                    // leaves value null in either direction, which leads to the exception below.
                    if (addUnit)
                    {
                        unit = GetUnit(data.Columns[colname].Caption);
                        if (unit == null)
                            break;
                        value = rowtemp[colname] + unit;
                    }
                    else
                        value = Convert.ChangeType(rowtemp[colname], data.Columns[colname].DataType);
                    break;
                }
            }
            else
            {
                //start at the end and search backward for the first match
                rowindex = data.Rows.Count - 1;
                while (rowindex >= 0)
                {
                    row = data.Rows[rowindex];
                    start = (double)row[FREQSTART_COL];
                    stop = (double)row[FREQSTOP_COL];
                    if (start <= freq && freq <= stop)
                    {
                        if (addUnit)
                        {
                            unit = GetUnit(data.Columns[colname].Caption);
                            if (unit != null)
                                value = row[colname] + unit;
                        }
                        else
                            value = Convert.ChangeType(row[colname], data.Columns[colname].DataType);
                        break;
                    }
                    rowindex--;
                }
            }

            if (value == null)
            {
                // Reached when no segment contains freq or when the caption has no unit.
                throw new Exception(datalrs.GetString("errValForFrequency") + ": " + freq + " <= " + data.TableName);
            }

            return value;
        }
    }
}
