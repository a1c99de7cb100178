/*
 * Builds the antenna catalogue from a spreadsheet embedded in the assembly. One sheet lists the
 * antennas, and every other sheet except the readme adds uncertainty entries to them.
 * loadDefinitionsFile runs parseAntennas first, then parseUnsecrtainties once per extra sheet, and
 * reads the version last. The uncertainty pass fills the same Antenna objects made by the first
 * pass and needs each extra sheet to list the antennas in the same row order. Both parsers find
 * columns by title through createRowsDictionary, and GetInstance creates one shared wrapper on
 * first use.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using Daltalix.Common;

namespace Daltalix.Measurement.Specific.AntennaCalibration.antennas
{
    /// <summary>
    /// Wrapper class for Antcal Definitions xls file.
    /// </summary>
    public class AntcalDefinitionsWrapperAPC : AntcalDefinitionsWrapper
    {

        /// <summary>
        /// Titles and sheet names looked up in the spreadsheet. They are used as dictionary keys
        /// and compared with string equality, so they must match the spreadsheet text exactly.
        /// </summary>
        protected const string ANTENNAS = "Antennas";
        protected const string FREQUENCY_RANGE = "Frequency Range";
        protected const string DISTANCE = "Distance";
        protected const string TRANSMITT_ANTENNA_HEIGHT = "Transmit Antenna Height";
        protected const string GROUNDPLANE_HORIZONTAL = "GROUNDPLANE HORIZONTAL";
        protected const string GROUNDPLANE_VERTICAL = "GROUNDPLANE VERTICAL";
        protected const string FREESPACE = "FREESPACE";

        protected static AntcalDefinitionsWrapperAPC instance;

        /// <summary>
        /// Singleton pattern implementation.
        /// </summary>
        /// <returns>Instance of this class.</returns>
        public static AntcalDefinitionsWrapper GetInstance()
        {
            if (instance == null)
            {
                instance = new AntcalDefinitionsWrapperAPC();
            }
            return instance;
        }

        /// <summary>
        /// Loads the definitions file embedded in this assembly.
        /// </summary>
        protected override void loadDefinitionsFile()
        {
            //Loading embedded AntcalDefinitionsAPC.xls
            Stream defFileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Daltalix.Measurement.Specific.AntennaCalibration.antennas.AntcalDefinitionsAPC.xls");
            XLSEditorGemBox xlsDefEditor = new XLSEditorGemBox();
            xlsDefEditor.OpenStream(defFileStream);

            // The collections are replaced before any check. An empty workbook therefore leaves
            // them empty rather than null, and it returns without setting the version.
            antennaTypes = new List<string>();
            this.antennas = new Dictionary<string, List<Antenna>>();

            string[] sheetNames = (string[])xlsDefEditor.GetWorksheetNames();
            if (sheetNames == null || sheetNames.Length == 0)
            {
                return;
            }

            // A workbook that has sheets but no Antennas sheet is an error, while a workbook with
            // no sheets at all is accepted.
            if (xlsDefEditor.GetSheet(ANTENNAS) == null)
            {
                throw new Exception("Antennas sheet doesn't exists");
            }

            //parsing first sheet.
            List<Antenna> antennasValues = parseAntennas(xlsDefEditor);
            // Each antenna gets its own single-element list keyed by its type text. These same
            // Antenna objects go on to the uncertainty pass, which fills their bundles in place.
            foreach (Antenna antenna in antennasValues)
            {
                antennaTypes.Add(antenna.AntennaType);
                List<Antenna> typeAntennas = new List<Antenna>();
                typeAntennas.Add(antenna);
                Antennas.Add(antenna.AntennaType, typeAntennas);
            }

            //parsing next sheets one by one.
            int j = 0;
            // Sheets are taken in workbook order. Because getUncertainty returns the first match,
            // entries from earlier sheets win over later ones with overlapping ranges.
            while (j < sheetNames.Length)
            {
                string sheetName = sheetNames[j];
                if (README_SHEET != sheetName && ANTENNAS != sheetName)
                {
                    parseUnsecrtainties(sheetName, xlsDefEditor, antennasValues);
                }
                j++;
            }

            //Getting version number.
            this.version = GetVersion(xlsDefEditor);
        }

        /// <summary>
        /// Gets the dictionary if row titles with corespondign rows, including thos sheets.
        /// </summary>
        /// <param name="sheetName">Sheet that will be parsed for dictionary.</param>
        /// <param name="xlsEditor">Xls editor in which that sheet is located.</param>
        /// <returns>Dictionary</returns>
        protected static Dictionary<string, int> createRowsDictionary(string sheetName, XLSEditorGemBox xlsEditor)
        {
            // Maps each non-null value that GetColumnRows returns for index 0 to its 1-based
            // position, and a repeated title keeps its first position. For example, values
            // ["Antenna Type", null, "Model"] give {Antenna Type: 1, Model: 3}. The parsers pass
            // these positions as the column argument of cell reads. A title missing from the sheet
            // makes their dictionary lookup throw KeyNotFoundException.
            Dictionary<string, int> titleRowsDictionary = new Dictionary<string, int>();
            List<string> rowTitleList = xlsEditor.GetColumnRows(0, sheetName);

            for (int i = 0; i < rowTitleList.Count; i++)
            {
                if (rowTitleList[i] != null && !titleRowsDictionary.ContainsKey(rowTitleList[i]))
                {
                    titleRowsDictionary.Add(rowTitleList[i], i + 1);
                }
            }

            return titleRowsDictionary;
        }

        /// <summary>
        /// Parses the antennas sheet
        /// </summary>
        /// <param name="xlsDefEditor">Xls editor, which contains the sheet to be parsed.</param>
        /// <returns>List of Antennas</returns>
        private List<Antenna> parseAntennas(XLSEditorGemBox xlsDefEditor)
        {
            List<Antenna> Antennas = new List<Antenna>();

            object antennaSheet = xlsDefEditor.GetSheet(ANTENNAS);

            if (antennaSheet != null)
            {
                // Data starts at row 2, below the title row. Reading stops at the first row whose
                // type cell is null, so a blank type ends the list even if later rows hold data.
                int rowNumber = 2;
                object cellValue = null;
                Dictionary<string, int> titleRowsDictionary = createRowsDictionary(ANTENNAS, xlsDefEditor);
                while ((cellValue = xlsDefEditor.GetCellValue(antennaSheet, titleRowsDictionary[ANTENNA_TYPE], rowNumber)) != null)
                {
                    Antenna antenna = new Antenna();
                    Antennas.Add(antenna);

                    antenna.AntennaType = cellValue.ToString();
                    antenna.Model = getCellValue(xlsDefEditor, antennaSheet, titleRowsDictionary[ANTENNA_MODEL], rowNumber);
                    antenna.Sn = getCellValue(xlsDefEditor, antennaSheet, titleRowsDictionary[ANTENNA_SN], rowNumber);
                    antenna.Polarization = getCellValue(xlsDefEditor, antennaSheet, titleRowsDictionary[ANTENNA_POLARIZATION], rowNumber);

                    // Expects "start-stop" text, which is split on '-' with each part converted by
                    // uc. A value with no '-' makes the second index throw
                    // IndexOutOfRangeException.
                    string freqRange = getCellValue(xlsDefEditor, antennaSheet, titleRowsDictionary[FREQUENCY_RANGE], rowNumber);
                    string[] splittedFrequency = freqRange.Split('-');
                    antenna.StartFrequency = uc.ConvertToBasicUnit(splittedFrequency[0].Trim());
                    antenna.StopFrequency = uc.ConvertToBasicUnit(splittedFrequency[1].Trim());

                    rowNumber++;
                }

            }

            return Antennas;
        }

        /// <summary>
        /// Parses the uncertainties.
        /// </summary>
        /// <param name="sheetName">Name of the sheet.</param>
        /// <param name="xlsDefEditor">Xls editor.</param>
        private List<AntennaUncertainty> parseUnsecrtainties(string sheetName, XLSEditorGemBox xlsDefEditor, List<Antenna> antennaValues)
        {
            List<AntennaUncertainty> uncertainties = new List<AntennaUncertainty>(3);
            Dictionary<string, int> titleRowsDictionary = createRowsDictionary(sheetName, xlsDefEditor);

            object currSheet = xlsDefEditor.GetSheet(sheetName);
            List<string> valuesList = xlsDefEditor.GetColumnRows(0, sheetName);

            for (int i = 0; i < antennaValues.Count; i++)
            {
                // Antenna i is read from row i + 2, so every uncertainty sheet must list the
                // antennas in the same order as the Antennas sheet.
                int rowNumber = i + 2;
                // Holds the values at index rowNumber - 1 (index 1 for the first antenna). It is
                // passed together with the index-0 values and each uncertainty title's position to
                // ParseUncertainty.
                List<string> rowValues = xlsDefEditor.GetColumnRows(rowNumber - 1, sheetName);

                Antenna antenna = antennaValues[i];

                double[] transmitAntennaHeight = null;

                string value = getCellValue(xlsDefEditor, currSheet, titleRowsDictionary[TRANSMITT_ANTENNA_HEIGHT], rowNumber);
                // A null or "-" cell leaves the range null, which IsInRange in Antenna treats as
                // matching any height. Otherwise the "start-end" text is split and each end is
                // converted by uc.
                if (value != null && value != "-")
                {
                    string[] transmitAntennaHeightStrings = value.Split('-');
                    double start = uc.ConvertToBasicUnit(transmitAntennaHeightStrings[0].Trim());
                    double end = uc.ConvertToBasicUnit(transmitAntennaHeightStrings[1].Trim());
                    transmitAntennaHeight = new double[2] { start, end };
                }

                double[] distanceRange = null;
                value = getCellValue(xlsDefEditor, currSheet, titleRowsDictionary[DISTANCE], rowNumber);
                if (value != null && value != "-")
                {
                    string[] distanceStrings = value.Split('-');
                    double start = uc.ConvertToBasicUnit(distanceStrings[0].Trim());
                    double end = uc.ConvertToBasicUnit(distanceStrings[1].Trim());
                    distanceRange = new double[2] { start, end };
                }

                // Each sheet adds three entries per antenna: groundplane horizontal, groundplane
                // vertical and freespace. All three share the same height and distance arrays. The
                // polarisation and procedure set here are what getUncertainty compares against.
                int index = titleRowsDictionary[GROUNDPLANE_HORIZONTAL];
                List<double> values = ParseValuesFromRows(valuesList, index);
                AntennaUncertainty uncertainty = ParseUncertainty(values, rowValues, index);
                uncertainty.TransmittAntennaHeightRange = transmitAntennaHeight;
                uncertainty.Name = GROUNDPLANE_HORIZONTAL;
                uncertainty.DistanceRange = distanceRange;
                uncertainty.Polarization = "Horizontal";
                uncertainty.Procedure = "APC_Groundplane";

                antenna.UncertaintyBundle.Add(uncertainty);

                index = titleRowsDictionary[GROUNDPLANE_VERTICAL];
                values = ParseValuesFromRows(valuesList, index);
                uncertainty = ParseUncertainty(values, rowValues, index);
                uncertainty.TransmittAntennaHeightRange = transmitAntennaHeight;
                uncertainty.Name = GROUNDPLANE_VERTICAL;
                uncertainty.DistanceRange = distanceRange;
                uncertainty.Polarization = "Vertical";
                uncertainty.Procedure = "APC_Groundplane";

                antenna.UncertaintyBundle.Add(uncertainty);

                index = titleRowsDictionary[FREESPACE];
                values = ParseValuesFromRows(valuesList, index);
                uncertainty = ParseUncertainty(values, rowValues, index);
                uncertainty.TransmittAntennaHeightRange = transmitAntennaHeight;
                uncertainty.Name = FREESPACE;
                uncertainty.DistanceRange = distanceRange;
                // Freespace sets no polarisation here, so it keeps whatever ParseUncertainty gave
                // it. If that is null, any requested polarisation matches in getUncertainty.
                uncertainty.Procedure = "APC_Freespace";
                antenna.UncertaintyBundle.Add(uncertainty);
            }

            return uncertainties;
        }
    }
}
