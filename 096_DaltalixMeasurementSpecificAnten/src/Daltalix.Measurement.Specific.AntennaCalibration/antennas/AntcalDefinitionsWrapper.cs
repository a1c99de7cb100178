/*
 * Loads antenna definitions from a spreadsheet embedded in the assembly and serves them by antenna
 * type and model. One shared instance reads the workbook in its constructor. Each worksheet other
 * than the readme and impedance sheets becomes an antenna type; its first row is turned into a
 * column mapper, and each later row becomes an Antenna. The impedance sheet fills an
 * AntennaImpedance table, and the readme sheet's first cell supplies the version string. A
 * placeholder type and model "-" is registered before any sheet is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Daltalix.Measurement.Report;
using Daltalix.Common;

namespace Daltalix.Measurement.Specific.AntennaCalibration.antennas
{
    public class AntcalDefinitionsWrapper
    {
        /// <summary>
        /// Same text as the placeholder type and model key that loadDefinitionsFile registers
        /// before reading the sheets.
        /// </summary>
        public const string CUSTOM_OPTION = "-";
        /// <summary>
        /// Assigned as the Name of each antenna's VSWR uncertainty in CreateAntenna.
        /// </summary>
        public const string UNCERTAINTY_VSWR = "VSWR";

        protected const string ANTENNA_TYPE = "Type";
        /// <summary>
        /// Header texts in a sheet's first row; CreateColumnsMapper matches them exactly, including
        /// case.
        /// </summary>
        protected const string ANTENNA_MODEL = "Model";
        protected const string ANTENNA_SN = "SN";
        protected const string ANTENNA_POLARIZATION = "Polarization";
        /// <summary>
        /// Sheet name that loadDefinitionsFile skips when collecting antenna types.
        /// </summary>
        protected const string README_SHEET = "Readme";

        /// <summary>
        /// Converts the fstart and fstop cell texts to basic units; it must exist before
        /// loadDefinitionsFile runs.
        /// </summary>
        protected readonly UnitConversion uc;

        private AntennaImpedance impedance;
        /// <summary>
        /// Keyed by worksheet name, plus "-" for the placeholder; each list holds one Antenna per
        /// data row, in sheet order.
        /// </summary>
        protected Dictionary<string, List<Antenna>> antennas;
        protected List<string> antennaTypes;
        protected static AntcalDefinitionsWrapper instance;
        protected string version;

        /// <summary>
        /// The first call builds the instance and loads the whole workbook, so it fails if the
        /// Readme sheet is missing; later calls return the same object.
        /// </summary>
        public static AntcalDefinitionsWrapper GetInstance()
        {
            if (instance == null)
			{
				instance = new AntcalDefinitionsWrapper();
			}

			return instance;
        }

		/// <summary>
		/// uc is assigned before loading because CreateAntenna uses it. loadDefinitionsFile is
		/// virtual, so a subclass override runs before that subclass's own constructor body.
		/// </summary>
		protected AntcalDefinitionsWrapper()
		{
			this.uc = new UnitConversion();
			loadDefinitionsFile();
		}

        public string Version
        {
            get
            {
                return version;
            }
        }

        public Dictionary<string, List<Antenna>> Antennas
        {
            get
            {
                return antennas;
            }
        }

        public AntennaImpedance AntennaImpedance
        {
            get
            {
                return impedance;
            }
        }

        public List<string> AntennaTypes
        {
            get
            {
                return antennaTypes;
            }
        }

        /// <summary>
        /// Returns model names in sheet row order; an unknown type gives an empty list, and "-"
        /// gives ["-"].
        /// </summary>
        public List<string> AntennaModels(string antennaType)
        {
            List<string> list = new List<string>();
			
			if (this.antennas.ContainsKey(antennaType))
			{
				foreach (Antenna antenna in this.antennas[antennaType])
				{
					list.Add(antenna.Model);
				}
			}
			
			return list;
        }

        /// <summary>
        /// An exact model match returns the stored object. Otherwise, if the type has any entry, it
        /// returns a new Antenna built from the first entry's fields with the requested model name.
        /// An unknown type, or one with no entries, gives null.
        /// </summary>
        public Antenna GetAntenna(string antennaType, string antennaModel)
        {
			if (this.antennas.ContainsKey(antennaType))
			{
				foreach (Antenna antennas in this.antennas[antennaType])
				{
					if (antennas.Model == antennaModel)
					{
						return antennas;
					}
				}
				
				// Fallback example: for a type with models "A" and "B", a request for "C" yields a
				// new antenna with A's values and the model "C".
				if (this.antennas[antennaType].Count > 0)
				{
					Antenna source = this.antennas[antennaType][0];
					Antenna antenna = new Antenna();
					antenna.AntennaType = source.AntennaType;
					antenna.Model = antennaModel;
					antenna.Sn = source.Sn;
					antenna.Polarization = source.Polarization;
					antenna.StartFrequency = source.StartFrequency;
					antenna.StopFrequency = source.StopFrequency;
					antenna.Impedance = source.Impedance;
					antenna.UncertaintyAF = source.UncertaintyAF;
					antenna.UncertaintyVSWR = source.UncertaintyVSWR;
					antenna.UncertaintyBalun = source.UncertaintyBalun;
					antenna.UncertaintyBundle.AddRange(source.UncertaintyBundle);
					return antenna;
				}
			}
			
			return null;
        }

        protected virtual void loadDefinitionsFile()
        {
			// The workbook is read as a manifest resource from the assembly returned by
			// GetCallingAssembly.
			Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream("Daltalix.Measurement.Specific.AntennaCalibration.antennas.AntcalDefinitions.xls");
			XLSEditorGemBox xLSEditorGemBox = new XLSEditorGemBox();
            {
				xLSEditorGemBox.OpenStream(stream);
				antennaTypes = new List<string>();
				this.antennas = new Dictionary<string, List<Antenna>>();
				// The placeholder goes in first, so "-" is always the first entry of AntennaTypes.
				antennaTypes.Add("-");
				
				List<Antenna> antennaList = new List<Antenna>();
				antennaList.Add(GetDummyAntenna());
				Antennas.Add("-", antennaList);
				
				string[] worksheets = (string[]) xLSEditorGemBox.GetWorksheetNames();
				int index = 0;
				while (index < worksheets.Length)
				{
					string value = worksheets[index];
					
					// The sheet named "Impedance" fills the impedance table instead of becoming a
					// type. A sheet named "-" would collide with the placeholder key, and
					// Dictionary.Add would throw.
					if (value == "Impedance")
					{
						impedance = LoadImpedance(xLSEditorGemBox);
					}
					else if (value != README_SHEET)
					{
						AntennaTypes.Add(value);
						Antennas.Add(value, LoadAntenna(value, xLSEditorGemBox));
					}
					
					index += 1;
				}
				
				// Read last; if the Readme sheet is missing, GetVersion throws and construction
				// fails.
				version = GetVersion(xLSEditorGemBox);
			}
        }

        protected string GetVersion(XLSEditorGemBox xlsEditor)
        {
			object obj = xlsEditor.GetSheet("Readme");
			
			if (obj == null)
			{
				throw new Exception("Readme sheet doesn't exists");
			}
			
			// Returns the text of the cell at row 1, column 1, or null when that cell is empty.
			return getCellValue(xlsEditor, obj, 1, 1);
        }

        protected string getCellValue(XLSEditorGemBox xlsEditor, object sheet, int row, int col)
        {
			object obj = xlsEditor.GetCellValue(sheet, row, col);
			if (obj != null)
			{
				return obj.ToString();
			}
			
			return null;
        }

		/// <summary>
		/// Only Model, AntennaType and Polarization are set; every other field keeps its default.
		/// </summary>
		protected Antenna GetDummyAntenna()
		{
			Antenna antenna = new Antenna();
			antenna.Model = "-";
			antenna.AntennaType = "-";
			antenna.Model = "-";
			antenna.Polarization = "";
			return antenna;
		}

		/// <summary>
		/// Row 0 holds the frequencies from cell 1 onward. Each later row holds a name in cell 0
		/// and values from cell 1, matched to those frequencies. Reading stops at the first row
		/// with no cells.
		/// </summary>
		private static AntennaImpedance LoadImpedance(XLSEditorGemBox xlsEditor)
		{
			AntennaImpedance impedance = new AntennaImpedance();
			
			if (xlsEditor != null)
			{
				List<string> rows = xlsEditor.GetColumnRows(0, "Impedance");
				List<double> frequencyList = ParseValuesFromRows(rows, 1);
				int rowIndex = 1;
				
				// rowIndex++ is post-increment, so rows 1, 2, 3 and so on are read until one
				// returns no cells.
				for (rows = xlsEditor.GetColumnRows(rowIndex++, "Impedance"); rows.Count != 0; rows = xlsEditor.GetColumnRows(rowIndex++, "Impedance"))
				{
					List<double> values = ParseValuesFromRows(rows, 1);
					
					// frequencyList is null only when the header row itself was null; in that case
					// no impedance is added.
					if (frequencyList != null)
					{
						impedance.AddImpedance(rows[0], frequencyList, values);
					}
				}
			}
			
			return impedance;
		}

        /// <summary>
        /// Row 0 is the header that drives the mapper. Each later row becomes an Antenna tagged
        /// with the sheet name, until the first row with no cells.
        /// </summary>
        private List<Antenna> LoadAntenna(string antennaType, XLSEditorGemBox xlsEditor)
        {
			List<Antenna> list = new List<Antenna>();
			
			if (antennaType != null && xlsEditor != null)
			{
				List<string> rows = xlsEditor.GetColumnRows(0, antennaType);
				AntennaColumnsMapper mapper = CreateColumnsMapper(rows);
				int rowIndex = 1;
				
				while (true)
				{
					rows = xlsEditor.GetColumnRows(rowIndex++, antennaType);
					
					if (rows.Count == 0)
					{
						break;
					}
					
					Antenna antenna = CreateAntenna(rows, mapper);
					
					if (antenna != null)
					{
						antenna.AntennaType = antennaType;
						list.Add(antenna);
					}
				}
			}
			
			return list;
        }

        /// <summary>
        /// Records the cell position of each known header. For uncertainty headers, the frequencies
        /// follow in the same header row from the next cell up to a null cell. Example: Model, SN,
        /// Polarization, fstart, fstop, U_AF, 30, 100, 300 maps AF to column 5 with frequencies
        /// [30, 100, 300].
        /// </summary>
        private static AntennaColumnsMapper CreateColumnsMapper(IList<string> titleRow)
        {
            if (titleRow != null)
            {
				AntennaColumnsMapper antennaColumnsMapper = new AntennaColumnsMapper();
				int index = 0;
				foreach (string value in titleRow)
				{
					switch (value)
					{
						case ANTENNA_MODEL:
							antennaColumnsMapper.SetModelMapping(index);
						break;
						case ANTENNA_SN:
							antennaColumnsMapper.SetSNMapping(index);
						break;
						case ANTENNA_POLARIZATION:
							antennaColumnsMapper.SetPolarizationMapping(index);
						break;
						case "fstart":
							antennaColumnsMapper.SetStartFreqMapping(index);
						break;
						case "fstop":
							antennaColumnsMapper.SetStopFreqMapping(index);
						break;
						case "impedance":
							antennaColumnsMapper.SetImpedanceMapping(index);
						break;
						case "U_AF":
							antennaColumnsMapper.SetAfUncertaintyMapping(index);
							antennaColumnsMapper.SetAfFrequenciesRow(ParseValuesFromRows(titleRow, index + 1));
						break;
						case "U_VSWR":
							antennaColumnsMapper.SetVswrUncertaintyMapping(index);
							antennaColumnsMapper.SetVswrFrequenciesRow(ParseValuesFromRows(titleRow, index + 1));
						break;
						case "U_Bal":
							antennaColumnsMapper.SetBalancingUncertaintyMapping(index);
							antennaColumnsMapper.SetBalancingFrequenciesRow(ParseValuesFromRows(titleRow, index + 1));
						break;
					}
					
					index += 1;
				}
				
				return antennaColumnsMapper;
            }
            
            return null;
        }
		
		/// <summary>
		/// Converts cells from startIndex up to the end or the first null cell. A startIndex of 0
		/// or below, or null rows, gives null; a start at or past the end gives an empty list.
		/// </summary>
		protected static List<double> ParseValuesFromRows(IList<string> rows, int startIndex)
		{
			if (rows != null && startIndex > 0)
			{
				List<double> values = new List<double>();
				
				for (; startIndex < rows.Count; startIndex++)
				{
					if (rows[startIndex] == null)
					{
						break;
					}
					
					values.Add(Utility.StringToDouble(rows[startIndex]));
				}
				
				return values;
			}
			
			return null;
		}

        /// <summary>
        /// A required header that is absent leaves its column at 0, so cell 0 is read for it.
        /// Impedance and uncertainty columns default to -2 and are then skipped, because the checks
        /// below and in ParseUncertainty reject them.
        /// </summary>
        private Antenna CreateAntenna(IList<string> row, AntennaColumnsMapper columnsMapper)
        {
			if (row != null && columnsMapper != null)
			{
				Antenna antenna = new Antenna();
				
				antenna.Model = row[columnsMapper.ModelColumn()];
				antenna.Sn = row[columnsMapper.SNColumn()];
				antenna.Polarization = row[columnsMapper.PolarizationColumn()];
				antenna.StartFrequency = uc.ConvertToBasicUnit(row[columnsMapper.StartFreqColumn()]);
				antenna.StopFrequency = uc.ConvertToBasicUnit(row[columnsMapper.StopFreqColumn()]);
				
				// A column of -2 means the header was absent. A header found in cell 0 is not read
				// here either.
				if (columnsMapper.ImpedanceColumn() > 0)
				{
					antenna.Impedance = row[columnsMapper.ImpedanceColumn()];
				}
				
				// Values sit under the frequency headers, one cell after the label column. With
				// U_AF in column 5, cells 6, 7 and 8 are paired with the three AF frequencies. A
				// missing header gives -2 + 1 = -1, which returns null.
				antenna.UncertaintyAF = ParseUncertainty(columnsMapper.AfFrequenciesRow(), row, columnsMapper.AfUncertaintyColumn() + 1);
				
				if (antenna.UncertaintyAF != null)
				{
					antenna.UncertaintyAF.Name = "AF";
					antenna.UncertaintyAF.Unit = "dB";
				}
				
				antenna.UncertaintyVSWR = ParseUncertainty(columnsMapper.VswrFrequenciesRow(), row, columnsMapper.VswrUncertaintyColumn() + 1);
				
				if (antenna.UncertaintyVSWR != null)
				{
					antenna.UncertaintyVSWR.Name = UNCERTAINTY_VSWR;
					antenna.UncertaintyVSWR.Unit = "1";
				}
				
				antenna.UncertaintyBalun = ParseUncertainty(columnsMapper.BalancingFrequenciesRow(), row, columnsMapper.BalancingUncertaintyColumn() + 1);
				
				if (antenna.UncertaintyBalun != null)
				{
					antenna.UncertaintyBalun.Name = "Balun";
					antenna.UncertaintyBalun.Unit = "dBm";
				}
				
				return antenna;
			}
            
            return null;
        }

        /// <summary>
        /// Builds an n-by-2 array with the frequency in column 0 and the value in column 1. A cell
        /// past the row's end, or one that does not parse, becomes NaN. Example: frequencies [30,
        /// 100, 300] and cells "0.5", "x" at the end of the row give [[30, 0.5], [100, NaN], [300,
        /// NaN]].
        /// </summary>
        protected static AntennaUncertainty ParseUncertainty(IList<double> frequencies, IList<string> rows, int startIndex)
        {
            if (frequencies != null && rows != null && startIndex > 0 && startIndex < rows.Count)
            {
                double[,] data = new double[frequencies.Count, 2];
                for (int i = 0; i < frequencies.Count; i++)
                {
                    data[i, 0] = frequencies[i];
                    int rowsIndex = startIndex + i;
                    if (rowsIndex >= rows.Count)
                    {
                        data[i, 1] = Double.NaN;
                    }
                    else if (!Utility.StringToDouble(rows[rowsIndex], out data[i, 1]))
                    {
                        data[i, 1] = Double.NaN;
                    }
                }
                return new AntennaUncertainty(data);
            }
            
            return null;
        }

        /// <summary>
        /// Holds the cell positions of the header columns found in a sheet's first row, plus the
        /// frequency lists parsed after each uncertainty header. Entries that are never set keep
        /// their defaults.
        /// </summary>
        private class AntennaColumnsMapper
        {
            private int impedanceColumn;
            private int modelColumn;
            private int snColumn;
            private int polarizationColumn;
            private int startFreqColumn;
            private int stopFreqColumn;
            private List<double> afFrequencies;
            private List<double> vswrFrequencies;
            private List<double> balancingFrequencies;
            private int afUncertaintyColumn;
            private int vswrUncertaintyColumn;
            private int balancingUncertaintyColumn;
            
            //Getter and Setter
            public int ModelColumn()
            {
                return modelColumn;
            }

            public void SetModelMapping(int column)
            {
                modelColumn = column;
            }

            public int SNColumn()
            {
                return snColumn;
            }

            public void SetSNMapping(int column)
            {
                snColumn = column;
            }

            public int PolarizationColumn()
            {
                return polarizationColumn;
            }

            public void SetPolarizationMapping(int column)
            {
                polarizationColumn = column;
            }

            public int StartFreqColumn()
            {
                return startFreqColumn;
            }

            public void SetStartFreqMapping(int column)
            {
                startFreqColumn = column;
            }

            public int StopFreqColumn()
            {
                return stopFreqColumn;
            }

            public void SetStopFreqMapping(int column)
            {
                stopFreqColumn = column;
            }

            public int ImpedanceColumn()
            {
                return impedanceColumn;
            }

            public void SetImpedanceMapping(int column)
            {
                impedanceColumn = column;
            }

            public int AfUncertaintyColumn()
            {
                return afUncertaintyColumn;
            }

            public void SetAfUncertaintyMapping(int column)
            {
                afUncertaintyColumn = column;
            }

            public List<double> AfFrequenciesRow()
            {
                return afFrequencies;
            }

            public void SetAfFrequenciesRow(List<double> afFrequencies)
            {
                this.afFrequencies = afFrequencies;
            }

            public List<double> VswrFrequenciesRow()
            {
                return vswrFrequencies;
            }

            public void SetVswrFrequenciesRow(List<double> vswrFrequencies)
            {
                this.vswrFrequencies = vswrFrequencies;
            }

            public List<double> BalancingFrequenciesRow()
            {
                return balancingFrequencies;
            }

            public void SetBalancingFrequenciesRow(List<double> balancingFrequencies)
            {
                this.balancingFrequencies = balancingFrequencies;
            }

            public int VswrUncertaintyColumn()
            {
                return vswrUncertaintyColumn;
            }

            public void SetVswrUncertaintyMapping(int column)
            {
                vswrUncertaintyColumn = column;
            }

            public int BalancingUncertaintyColumn()
            {
                return balancingUncertaintyColumn;
            }

            public void SetBalancingUncertaintyMapping(int column)
            {
                balancingUncertaintyColumn = column;
            }

            //Constructor
            public AntennaColumnsMapper()
            {
                // -2 marks a column as absent: adding 1 for the value start still gives -1, which
                // ParseUncertainty rejects, and ImpedanceColumn() > 0 fails for it. The other
                // columns default to 0.
                impedanceColumn = -2;
                afUncertaintyColumn = -2; 
                balancingUncertaintyColumn = -2;
                vswrUncertaintyColumn = -2; 
            }
        }
    }
}
