/*
 * Reads a measurement text file, hands its text to the MeasurementParser and builds XDataSet
 * tables from the parsed rows. Row 0 of the parsed data is a header: column 0 is the shared x axis
 * and each later column becomes a position with its own table holding an "x" and a "1" column.
 * Each build runs two passes: first it creates position, index and per-column tables from the
 * header, then it parses every later row as numbers into those tables. Any exception in either
 * pass is reported through Messages.Error and the method returns null. The last public methods
 * read the x range and step segments back out of a filled data set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Xml;
using System.IO;
using Daltalix.Common;
namespace Daltalix.Measurement.Settings
{
	public class MeasurementImporter
	{
		protected System.Resources.ResourceManager resourceManager;
		protected MeasurementParser measurementParser;
		/// <summary>
		/// The parser cannot be null because every import method passes the file text to it. The
		/// resource manager supplies the localized error texts shown when an import fails.
		/// </summary>
		public MeasurementImporter(MeasurementParser measurementParser)
		{
			if (measurementParser == null)
				throw new ArgumentNullException("Null argument in the constructor not allowed");
			resourceManager = Loader.getLanguageResource();
			this.measurementParser = measurementParser;
		}
		/// <summary>
		/// Reads the whole file into one string, so the parser sees the complete text at once.
		/// </summary>
		public virtual XmlElement ImportMeasurementDescription(string filename)
		{
			StreamReader sr = File.OpenText(filename);
			string fileinput = sr.ReadToEnd();
			sr.Close();
			return measurementParser.ParseMeasurementDescription(fileinput);
		}
		/// <summary>
		/// The returned list holds one string array per row. Callers treat index 0 as the header
		/// and the remaining rows as numbers.
		/// </summary>
		protected virtual List<string[]> ImportMeasurementData(string filename)
		{
			StreamReader sr = File.OpenText(filename);
			string fileinput = sr.ReadToEnd();
			sr.Close();
			return measurementParser.ParseMeasurementData(fileinput);
		}
		public virtual XDataSet ImportMeasurementResultsDataSet(string filename)
		{
			// With no dictionary, each position is named after its own header column.
			return ImportMeasurementResultsDataSet(filename, null);
		}
		protected virtual XDataSet ImportMeasurementResultsDataSet(string filename, Dictionary<string, string> dict)
		{
			List<string[]> parseddata = ImportMeasurementData(filename);
			return CreateMeasurementResultsSet(parseddata, dict);
		}
		protected virtual XDataSet ImportMeasurementDataSet(string filename, Dictionary<string, string> dict)
		{
			List<string[]> parseddata = ImportMeasurementData(filename);
			return CreateMeasurementDataSet(parseddata, dict);
		}
		public virtual XDataSet ImportMeasurementDataSet(string filename, XDataSet dataset)
		{
			List<string[]> parseddata = ImportMeasurementData(filename);
			return CreateMeasurementDataSet(parseddata, dataset);
		}
		/// <summary>
		/// Builds a fresh data set in the "Results" layout. It returns an empty set when the
		/// Positions or Results table is missing or the parsed list is empty. For example, header
		/// {x, A, B} yields positions A and B, index rows A_r and B_r, and data tables A_r and B_r.
		/// </summary>
		protected virtual XDataSet CreateMeasurementResultsSet(List<string[]> parseddata, Dictionary<string, string> dict)
		{
			if (parseddata == null)
				return null;
			XDataSet dataset = Data.CreateDataSet();
			if (!(dataset.Tables.Contains("Positions") && dataset.Tables.Contains("Results")) || (parseddata.Count == 0))
				return dataset;
			DataTable positionstable = dataset.Tables["Positions"];
			DataTable resultstable = dataset.Tables["Results"];
			//column names
			// add columns, positions and results to the data set
			string[] textcolumns = parseddata[0];
			string[] units = new string[textcolumns.Length];
			for (int i = 0; i < textcolumns.Length; i++)
				units[i] = UnitConversion.GetUnitString(ref textcolumns[i]);
			try
			{
				if (textcolumns.Length != 0)
				for (int i = 1; i < textcolumns.Length; i++)
				{
					DataRow pos = positionstable.NewRow();
					pos["id"] = textcolumns[i];
					if (dict != null)
						pos["position"] = dict[textcolumns[i]];
					else
						pos["position"] = textcolumns[i];
					pos["finished"] = true;
					positionstable.Rows.Add(pos);
					DataRow r = resultstable.NewRow();
					r["id"] = textcolumns[i] + "_r";
					r["no"] = 1;
					r["default"] = true;
					r["selected"] = true;
					r["xunit"] = units[0];
					r["yunit"] = units[i];
					resultstable.Rows.Add(r);
					DataTable t = new DataTable(textcolumns[i] + "_r");
					DataColumn c1 = new DataColumn("x", typeof(double));
					c1.DefaultValue = null;
					t.Columns.Add(c1);
					DataColumn c = new DataColumn("1", typeof(double));
					c.DefaultValue = null;
					t.Columns.Add(c);
					dataset.Tables.Add(t);
				}
			}
			catch (Exception e)
			{
				Messages.Error(resourceManager.GetString("errDataImportError") + "\n" + e.Message);
				return null;
			}
			// now fill the data in
			string trytoparse = "";
			try
			{
				// Starts at 1 to skip the header. For each data row, k pairs the n-th Results row
				// with data column n. The pairing is correct only while the Results rows appear in
				// header order. A row shorter than the header throws and ends the import with
				// null.
				for (int i = 1; i < parseddata.Count; i++)
				{
					string[] columns = parseddata[i];
					int k = 1;
					foreach (DataRow row in resultstable.Rows)
					{
						DataTable t = dataset.Tables[(string)row["id"]];
						DataRow r = t.NewRow();
						trytoparse = columns[0];
						// Commas become dots so that "1,5" and "1.5" both parse as 1.5 under the
						// invariant culture.
						trytoparse = trytoparse.Replace(",", ".");
						r["x"] = double.Parse(trytoparse, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
						trytoparse = columns[k++];
						trytoparse = trytoparse.Replace(",", ".");
						r["1"] = double.Parse(trytoparse, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
						t.Rows.Add(r);
					}
				}
			}
			catch (Exception e)
			{
				Messages.Error(resourceManager.GetString("errParseNumber") + " " + trytoparse + " \n" + e.Message);
				return null;
			}
			return dataset;
		}
		/// <summary>
		/// Same two passes as the results variant, but it uses the "Traces" table. The index row
		/// and the data table are named exactly after the header column, without a suffix.
		/// </summary>
		protected virtual XDataSet CreateMeasurementDataSet(List<string[]> parseddata, Dictionary<string, string> dict)
		{
			if (parseddata == null)
				return null;
			XDataSet dataset = Data.CreateDataSet();
			if (!(dataset.Tables.Contains("Positions") && dataset.Tables.Contains("Traces")) || (parseddata.Count == 0))
				return dataset;
			DataTable positionstable = dataset.Tables["Positions"];
			DataTable traces = dataset.Tables["Traces"];
			//column names
			// add columns, positions and results to the data set
			string[] textcolumns = parseddata[0];
			string[] units = new string[textcolumns.Length];
			for (int i = 0; i < textcolumns.Length; i++)
				units[i] = UnitConversion.GetUnitString(ref textcolumns[i]);
			try
			{
				if (textcolumns.Length != 0)
				for (int i = 1; i < textcolumns.Length; i++)
				{
					DataRow pos = positionstable.NewRow();
					pos["id"] = textcolumns[i];
					if (dict != null)
						pos["position"] = dict[textcolumns[i]];
					else
						pos["position"] = textcolumns[i];
					pos["finished"] = true;
					positionstable.Rows.Add(pos);
					CreateRowInTracesTable(traces, textcolumns[i], units[0], units[i]);
					dataset.Tables.Add(CreateMeasurementDataTable(textcolumns[i]));
				}
			}
			catch (Exception e)
			{
				Messages.Error(resourceManager.GetString("errDataImportError") + "\n" + e.Message);
				return null;
			}
			// now fill the data in
			string trytoparse = "";
			try
			{
				// As in the results variant, k walks the data columns in the order of the rows in
				// the Traces table.
				for (int i = 1; i < parseddata.Count; i++)
				{
					string[] columns = parseddata[i];
					int k = 1;
					foreach (DataRow row in traces.Rows)
					{
						DataTable t = dataset.Tables[(string)row["id"]];
						DataRow r = t.NewRow();
						r["x"] = GetValue(columns[0]);
						r["1"] = GetValue(columns[k++]);
						t.Rows.Add(r);
					}
				}
			}
			catch (Exception e)
			{
				Messages.Error(resourceManager.GetString("errParseNumber") + " " + trytoparse + " \n" + e.Message);
				return null;
			}
			return dataset;
		}
		/// <summary>
		/// Fills an existing data set instead of creating one. A header column gets a trace and a
		/// data table only if Positions already holds a row with that id. Columns without such a
		/// row are skipped. A null list or a null data set returns the given data set unchanged.
		/// </summary>
		protected virtual XDataSet CreateMeasurementDataSet(List<string[]> parseddata, XDataSet dataset)
		{
			if ((parseddata == null) || (dataset == null))
				return dataset;
			if (!(dataset.Tables.Contains("Positions") && dataset.Tables.Contains("Traces")) || (parseddata.Count == 0))
				return dataset;
			DataTable positionstable = dataset.Tables["Positions"];
			DataTable traces = dataset.Tables["Traces"];
			//column names
			// add columns, positions and results to the data set
			string[] textcolumns = parseddata[0];
			string[] units = new string[textcolumns.Length];
			for (int i = 0; i < textcolumns.Length; i++)
				units[i] = UnitConversion.GetUnitString(ref textcolumns[i]);
			try
			{
				if (textcolumns.Length != 0)
				for (int i = 1; i < textcolumns.Length; i++)
				{
					DataRow pos = GetRowFromTable(textcolumns[i], positionstable);
					if (pos != null)
					{
						pos["id"] = textcolumns[i];
						pos["finished"] = true;
						CreateRowInTracesTable(traces, textcolumns[i], units[0], units[i]);
						dataset.Tables.Add(CreateMeasurementDataTable(textcolumns[i]));
					}
				}
			}
			catch (Exception e)
			{
				Messages.Error(resourceManager.GetString("errDataImportError") + "\n" + e.Message);
				return null;
			}
			// now fill the data in
			string trytoparse = "";
			try
			{
				for (int i = 1; i < parseddata.Count; i++)
				{
					string[] columns = parseddata[i];
					int k = 1;
					foreach (DataRow row in traces.Rows)
					{
						DataTable t = dataset.Tables[(string)row["id"]];
						DataRow r = t.NewRow();
						r["x"] = GetValue(columns[0]);
						// Looks up the column by the trace id, so traces need not follow header
						// order. A trace whose id is missing from the header makes IndexOf return
						// -1, the indexing throws, and the method returns null.
						r["1"] = GetValue(columns[Array.IndexOf(textcolumns, (string)row["id"])]);
						t.Rows.Add(r);
					}
				}
			}
			catch (Exception e)
			{
				Messages.Error(resourceManager.GetString("errParseNumber") + " " + trytoparse + " \n" + e.Message);
				return null;
			}
			return dataset;
		}
		/// <summary>
		/// Prefers Traces over Results when both exist. It returns null when neither table is
		/// present.
		/// </summary>
		public ValuesPair GetFrequencyRangeFromDataset(XDataSet dataset)
		{
			if (dataset == null)
				return null;
			if (dataset.Tables.Contains("Traces"))
				return GetRangeFromTable("Traces", dataset);
			if (dataset.Tables.Contains("Results"))
				return GetRangeFromTable("Results", dataset);
			return null;
		}
		/// <summary>
		/// Splits the x values of the first trace into runs of equal spacing. Each ValuesPair holds
		/// start (A), end (B) and step (C). For example, x = 10, 20, 30, 50, 70 yields {10, 30,
		/// step 10} and {30, 70, step 20}. A table with fewer than two rows gives an empty list.
		/// </summary>
		public List<ValuesPair> GetFrequencyStepFromDataset(XDataSet dataset)
		{
			List<ValuesPair> resultlist = new List<ValuesPair>();
			if (dataset != null)
				if (dataset.Tables.Contains("Traces"))
				{
					DataTable tab = dataset.Tables["Traces"];
					if (tab.Rows.Count > 0)
					{
						DataRow row = (DataRow)tab.Rows[0];
						string tabname = (string)row["id"];
						string unit = (string)row["xunit"];
						if (dataset.Tables.Contains(tabname))
						{
							tab = dataset.Tables[tabname];
							if (tab.Rows.Count > 1)
							{
								double previous = double.NaN;
								decimal difference = -1;
								ValuesPair vp = new ValuesPair(double.NaN, double.NaN);
								int rowsdone = 1;
								foreach (DataRow item in tab.Rows)
								{
									double actual = (double)item["x"];
									// Equals is used because NaN == NaN is always false. The first
									// row only sets previous.
									if (!previous.Equals(double.NaN))
									{
										// Subtracts in decimal so that steps such as 0.1 are less
										// likely to differ by binary rounding and split a run.
										decimal diff = (decimal)actual - (decimal)previous;
										if (vp.A.Equals(double.NaN))
										{
											vp.A = previous;
											vp.UnitA = unit;
											vp.C = (double)diff;
											vp.UnitC = unit;
										}
										else if (difference != diff)
										{
											vp.B = previous;
											vp.UnitB = unit;
											resultlist.Add(vp);
											vp = new ValuesPair();
											vp.A = previous;
											vp.UnitA = unit;
											vp.C = (double)diff;
											vp.UnitC = unit;
										}
										// On the last row, the open segment is closed at the
										// current x value and stored.
										if (rowsdone == tab.Rows.Count)
										{
											vp.B = actual;
											vp.UnitB = unit;
											resultlist.Add(vp);
										}
										difference = diff;
									}
									previous = actual;
									rowsdone++;
								}
							}
						}
					}
				}
			return resultlist;
		}
		/// <summary>
		/// The first row of the named index table gives a data table id and the x unit. It returns
		/// the x values of that table's first and last rows, not its minimum and maximum, so the
		/// result is the range only when x is stored in order. Any missing table or empty table
		/// gives null.
		/// </summary>
		protected ValuesPair GetRangeFromTable(string name, DataSet dataset)
		{
			DataTable tab;
			string id, unit;
			if ((dataset != null) && dataset.Tables.Contains(name))
			{
				tab = dataset.Tables[name];
				if (tab.Rows.Count > 0)
				{
					DataRow row = (DataRow)tab.Rows[0];
					id = (string)row["id"];
					unit = (string)row["xunit"];
					if (dataset.Tables.Contains(id))
					{
						tab = dataset.Tables[id];
						if (tab.Rows.Count > 0)
						{
							double first = (double)((DataRow)tab.Rows[0])["x"];
							double last = (double)((DataRow)tab.Rows[tab.Rows.Count - 1])["x"];
							return new ValuesPair(first, last, unit, unit);
						}
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Does a linear scan for the first row whose "id" equals the given id. Object Equals on
		/// the boxed string compares values. It returns null when nothing matches.
		/// </summary>
		protected DataRow GetRowFromTable(string id, DataTable table)
		{
			DataRow retvalue;
			if((table == null)||(id==null))
				return null;
			retvalue = null;
			foreach (DataRow r in table.Rows)
				if (r["id"].Equals(id))
				{
					retvalue = r;
					break;
				}
			return retvalue;
		}
		/// <summary>
		/// Every trace added here is marked as number 1, default and selected.
		/// </summary>
		protected void CreateRowInTracesTable(DataTable tracestable, string positionName, string xUnit, string yUnit)
		{
			DataRow dr = tracestable.NewRow();
			dr["id"] = positionName;
			dr["no"] = 1;
			dr["default"] = true;
			dr["selected"] = true;
			dr["xunit"] = xUnit;
			dr["yunit"] = yUnit;
			tracestable.Rows.Add(dr);
		}
		/// <summary>
		/// The column names "x" and "1" are the names the fill loops write to.
		/// </summary>
		protected DataTable CreateMeasurementDataTable(string tableName)
		{
			DataTable t = new DataTable(tableName);
			DataColumn c1 = new DataColumn("x", typeof(double));
			c1.DefaultValue = null;
			t.Columns.Add(c1);
			DataColumn c = new DataColumn("1", typeof(double));
			c.DefaultValue = null;
			t.Columns.Add(c);
			return t;
		}
		/// <summary>
		/// Throws FormatException for non-numeric text. The import methods catch it and return
		/// null.
		/// </summary>
		protected double GetValue(string trytoparse)
		{
			trytoparse = trytoparse.Replace(",", ".");
			return double.Parse(trytoparse, CultureInfo.InvariantCulture.NumberFormat);
		}
		public MeasurementParser MeasurementParser
		{
			get { return measurementParser; }
		}
	}
}
