/*
 * Looks up values of one position's trace in a DataSet by exact x match. The table named after the
 * position ID holds the rows, with an "x" column and one column per trace. A metadata table
 * supplies the default trace number, taken from its single row that matches the id and has default
 * set to True. Each lookup resumes from the row of the last match, which makes ascending queries
 * cheap. On a miss it retries once from the first row.
 */
using System;
using System.Data;
using Daltalix.Common;
using Daltalix.Measurement.Common;

namespace Daltalix.Measurement.Settings
{
    public class PositionTraceWrapper
    {
        readonly private DataTable _measpoints;
        readonly private DataTable _defPosMetaData;
        readonly private DataSet _dataset;
        /// <summary>
        /// Column ordinal read for trace values: traceNo as given, or the default trace number when
        /// traceNo is -1.
        /// </summary>
        readonly private int _xvalindex = 1;
        readonly private int _defaulttraceno;
        readonly private string _posid;
        /// <summary>
        /// Row index of the last match, shared by every lookup as its starting point.
        /// </summary>
        private int _tempidx;


        #region Constructors
        /// <summary>
        /// -1 selects the position's default trace.
        /// </summary>
        public PositionTraceWrapper(string posID, string metaDataTableName, DataSet dataset) : this(posID, metaDataTableName, dataset, -1)
        {
        }

        public PositionTraceWrapper(string posID, string metaDataTableName, DataSet dataset, int traceNo)
        {
            if (dataset != null && metaDataTableName != null)
            {
                _dataset = dataset;
                _posid = posID;
                _xvalindex = traceNo;

                // If either table is missing, construction still succeeds but the tables stay
                // null. Lookups then throw NullReferenceException.
                if (dataset.Tables.Contains(metaDataTableName))
                {
                    _defPosMetaData = (System.Data.DataTable)dataset.Tables[metaDataTableName];
                    if (dataset.Tables.Contains(posID))
                    {
                        _measpoints = ((System.Data.DataTable)dataset.Tables[posID]);
                        // This throws unless exactly one default row exists, even when an explicit
                        // traceNo was passed.
                        _defaulttraceno = PositionTraceWrapper.GetDefaultTraceNumber(posID, _defPosMetaData);
                        if (traceNo == -1)
                            _xvalindex = _defaulttraceno;
                    }
                }
            }
            else
            {
                Log.log.Error("Dataset is not set in the constructor [PositionTraceWrapper]"); ;
                throw new Exception("Dataset is not set in the constructor [PositionTraceWrapper]");
            }
        }
         
        #endregion

        #region Methods
        public string[] GetDefaultTraceUnits()
        {

            return Data.getTraceUnits(_dataset, _defPosMetaData.TableName, _posid, _defaulttraceno);
        }
        #endregion

        #region Properties
        public int DefaultTraceNumber
        {
            get { return _defaulttraceno; }
        }

        public string PositionID
        {
            get { return _posid; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns NaN when no row has exactly this x. Example: for rows with x = 1, 2, 3, a query
        /// for 3 leaves the index at 2. A later query for 1 misses from row 2, resets to row 0 and
        /// finds it there.
        /// </summary>
        public double GetValueForFrequency(double freq)
        {
            double valueOfTrace = 0;
            /* Find the value from trace for freq value, starting at the last found row */
            valueOfTrace = getValueOfTraceWithXValue(freq, ref _tempidx);
            /* If the value is not found, search again from the first row */
            if (valueOfTrace.Equals(double.NaN)) //not found
            {
               // double.Equals, unlike ==, treats NaN as equal to NaN, so a miss reaches this
               // branch. The retry is skipped when the search already began at row 0.
               if(_tempidx > 0)
               {
                   _tempidx = 0;
                   valueOfTrace = getValueOfTraceWithXValue(freq, ref _tempidx);
               }
            }

            return valueOfTrace;
        }



        #endregion

        #region Private methods

        /// <summary>
        /// Scans forward with exact double equality, so near values such as 1.0000001 never match.
        /// The index is moved only when a match is found.
        /// </summary>
        private double getValueOfTraceWithXValue(double DefaultXValue, ref int idx)
        {
            double returnval = double.NaN;
            int i = idx;

            while (i <  _measpoints.Rows.Count)
            {
                DataRow row = _measpoints.Rows[i];
                if ((double)row["x"] == DefaultXValue)
                {
                    // The trace number is used directly as the column ordinal.
                    returnval = (double)row[_xvalindex];
                    idx = i;
                    break;
                }
                else
                    i++;
            }
            return returnval;
        }

        #endregion

        #region Static Methods
        public static int GetDefaultTraceNumber(string posID, DataTable data)
        {
            if (posID != null && data != null)
            {
                // Single quotes are doubled so that the ID stays a literal in the Select filter
                // expression.
                DataRow[] rows =(DataRow[]) data.Select("id = '" + posID.Replace("'", "''") + "' AND default = True");
                if (rows.Length == 1)
                {
                    // The cast requires the "no" column to hold Int32 values.
                    return (int)rows[0]["no"];
                }
                else
                {
                    string msg = "Position measurement doesn't contains default trace! [MeasurtementPositionWrapper.GetDefaultTraceNumber]";
                    Log.log.Fatal(msg);
                    throw new Exception(msg);
                }
            }

            // A null ID or null table gives -1, which the constructor then uses as the column
            // index when no traceNo is given.
            return -1;
        } 
        #endregion
    }
}
