/*
 * Builds the Excel report for NSA-type site measurements from the plugin settings. Create checks
 * the positions table to choose how position ids become column numbers, then hands off to the base
 * Create with an embedded template name. WriteSheets fills the workbook one sheet at a time and
 * moves a splash progress bar from 10 to 100. Several steps read the scan standard from ScanNorm
 * to decide which sheets to fill and which to delete. The isPANSA flag set in Create is read later
 * by PosIdToNumber, so Create must run before any sheet is written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Daltalix.Common;
using Daltalix.Measurement.Base;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Plugins.NSA_FAR
{
    public class ReportExcelNSA_FAR : ReportExcelNSA
    {
		public override void Create(GenericSettings pluginSettings)
		{
			DataTable positionsDT;

			isPANSA = true;
			positionsDT = ((DataSet) pluginSettings.Data).Tables ["Positions"];

			// Reads the first column of the second row, so the table needs at least two rows. The
			// check is true only when the cell holds the exact string "Hlc"; any other value,
			// DBNull included, switches to plain column numbering.
			if (!"Hlc".Equals(positionsDT.Rows[1][0]))
			{
				isPANSA = false;
			}

			// The template is found by resource name, so a plugin named "NSA_FAR" loads
			// "Daltalix.Measurement.Plugins.NSA_FAR.report.reporttemplate.xls".
			Create(pluginSettings,
			       "Daltalix.Measurement.Plugins." + pluginSettings.Name + ".report.reporttemplate.xls");
		}

	    /// <summary>
	    /// Set only by Create and false until then, which makes PosIdToNumber fall back to the
	    /// column index.
	    /// </summary>
	    private bool isPANSA;
	    /// <summary>
	    /// Maps a position id to its report column. In plain mode the column passes through
	    /// unchanged. Otherwise the id is mapped through the NewPosToOldPos table and shifted by
	    /// one, so a mapped value of 2 gives column 3.
	    /// </summary>
	    protected override int PosIdToNumber(string positionId, int col)
		{
			int j;

			if (!isPANSA)
			{
				return col;
			}

			// The test is "> 0", so an underscore at index 0 is left in place. "A_b" becomes "A"
			// before the lookup, which lets ids with a suffix share the entry of their base id.
			if ((j = positionId.IndexOf("_")) > 0)
			{
				//Remove polarisation indicator from old test positions
				positionId = positionId.Substring(0, j);
			}

			return Constants.NewPosToOldPos[positionId] + 1;
		}
		
		protected override void WriteSheets()
		{
			MeasurementSettings msmntSettings;
			string standard;

			// Must be set before WriteLimitData below, which receives these frequencies.
			frequencies = GetFrequencies();
			msmntSettings = (MeasurementSettings) ((PluginSettings) pluginSettings).MeasurementSettings;
			standard = ((SettingsParameterWrapper) new SettingsGroupWrapper((XmlElement) msmntSettings.ScanNorm).GetParameter("Standard")).Value.ToString();

			SplashProgress.StartSplash(resourceManager.GetString("CreatingReport") + " ...");
			WriteMeasurementInfo(measurementInfoWorksheet);
			SplashProgress.SetProgress(10);
			WriteVDirect();
			SplashProgress.SetProgress(20);
			WritePositionsData("Traces", string.Empty, vsiteWorkSheet);
			SplashProgress.SetProgress(30);
			WriteFactorsDataSheets();
			SplashProgress.SetProgress(40);

			// The results sheet is filled only for the two NSA-method standards; for every other
			// standard the template's sheet is removed.
			if (standard == "CISPR 16-1-4 (NSA method)" || standard == "CISPR 16-1-4 ed.2-2007 (NSA method)")
			{
				WritePositionsData("Results", "_r", anmeasurementWorkSheet);
			}
			else
			{
				editor.DeleteSheet(anmeasurementWorkSheet);
			}

			SplashProgress.SetProgress(50);
			WriteTheoryData();
			SplashProgress.SetProgress(60);
			WritePositionsData("_dsa", "_dsa", deviationWorkSheet);
			SplashProgress.SetProgress(70);
			// The limit table comes from the Limit parameter set and is written against the same
			// frequencies read at the start.
			WriteLimitData((DataTable) ((Params) msmntSettings.Limit).Data, frequencies, limitWorkSheet);
			SplashProgress.SetProgress(80);
			WriteMeasurementSettings(measurementSettingsWorksheet);
			SplashProgress.SetProgress(90);
			WriteDeviceSettingsSheets();
			SplashProgress.SetProgress(100);
		}
		
		protected override void WriteMeasurementSettings(Object workSheet)
		{
			MeasurementSettings measSettings;
			string standard;
			// Running worksheet row, starting at row 1. Label cells go in column 1 and values in
			// column 2, and each cnt++ both finishes a row and leaves a blank spacer row.
			int cnt = 1;

			if(null != pluginSettings && null != workSheet) //write frequency range etc from test settings
			{
				measSettings = (MeasurementSettings) ((PluginSettings) pluginSettings).MeasurementSettings;
				standard = ((SettingsParameterWrapper) new SettingsGroupWrapper((XmlElement) measSettings.ScanNorm).GetParameter("Standard")).Value.ToString();

				editor.SetCellValue(workSheet, cnt, 1, Daltalix.Common.Utility.LocalizeString("Scan", resourceManager));
				editor.SetCellValue(workSheet, cnt++, 2, standard);

				// Each factor file takes a blank row, a name row and a "File" row. Starting from
				// cnt 2, the first entry writes its name in row 4 and the file in row 5, leaving
				// cnt at 6.
				foreach (KeyValuePair<string, string> factorFile in factorFileNames)
				{
					cnt += 2;
					editor.SetCellValue(workSheet, cnt++, 1, factorFile.Key);
					editor.SetCellValue(workSheet, cnt, 1, Daltalix.Common.Utility.LocalizeString("File", resourceManager));
					editor.SetCellValue(workSheet, cnt++, 2, factorFile.Value);
				}
				cnt++;

				editor.SetCellValue(workSheet, cnt, 1, Daltalix.Common.Utility.LocalizeString("FrequencyRange", resourceManager));
				
				FrequencyRangeWrapper frw = new FrequencyRangeWrapper((XmlElement) measSettings.FrequencyRange);
				editor.SetCellValue(workSheet, cnt++, 2, frw.Start + frw.StartUnit + " - " + frw.Stop + frw.StopUnit);
				cnt++;
				WriteParameterFile(workSheet, (Params) measSettings.FrequencyStep, ref cnt);
				cnt++;
				cnt++;
				
				MeasurementDistanceWrapper mdw = new MeasurementDistanceWrapper((XmlElement) measSettings.MeasurementDistance);
				editor.SetCellValue(workSheet, cnt, 1, Daltalix.Common.Utility.LocalizeString("MeasurementDistance", resourceManager));
				editor.SetCellValue(workSheet, cnt++, 2, mdw.DistanceString);
				cnt++;

				// Only the Site Reference and NSA-method standards write the receive height; the
				// ARC standard writes the bottom, middle and top receive antenna values instead.
				// Any other standard writes no receive block.
				if (standard == "CISPR 16-1-4 (Site Reference)" ||
				    standard == "CISPR 16-1-4 ed.2-2007 (Site Reference)" ||
				    standard == "CISPR 16-1-4 (NSA method)" ||
				    standard == "CISPR 16-1-4 ed.2-2007 (NSA method)")
				{
					SettingsGroupWrapper receive = new SettingsGroupWrapper((XmlElement) measSettings.ReceiveAntenna);
					editor.SetCellValue(workSheet, cnt++, 1, Daltalix.Common.Utility.LocalizeString("ReceiveAntenna", resourceManager));
					editor.SetCellValue(workSheet, cnt, 1, Daltalix.Common.Utility.LocalizeString("HR", resourceManager));
					
					SettingsParameterWrapper hr=(SettingsParameterWrapper) receive.GetParameter("HR");
					editor.SetCellValue(workSheet, cnt++, 2, hr.Value+" "+hr.Unit);
					cnt++;
				}
				else if (standard == "ARC Transmission Loss Method")
				{
					XmlElement receiveAntennaElement = (XmlElement) measSettings.ReceiveAntenna;
					TransmittAntennaWrapper receiveAntenna = new TransmittAntennaWrapper(receiveAntennaElement);

					editor.SetCellValue(workSheet, cnt++, 1, Daltalix.Common.Utility.LocalizeString("ReceiveAntenna", resourceManager));
					editor.SetCellValue(workSheet, cnt, 1, Daltalix.Common.Utility.LocalizeString("Bottom", resourceManager));
					editor.SetCellValue(workSheet, cnt++, 2, receiveAntenna.BottomString);
					editor.SetCellValue(workSheet, cnt, 1, Daltalix.Common.Utility.LocalizeString("Middle", resourceManager));
					editor.SetCellValue(workSheet, cnt++, 2, receiveAntenna.MiddleString);
					editor.SetCellValue(workSheet, cnt, 1, Daltalix.Common.Utility.LocalizeString("Top", resourceManager));
					editor.SetCellValue(workSheet, cnt++, 2, receiveAntenna.TopString);
					cnt++;
				}

				XmlElement transmittAntennaElement = (XmlElement) measSettings.TransmitAntenna;
				TransmittAntennaWrapper transmittAntenna = new TransmittAntennaWrapper(transmittAntennaElement);

				editor.SetCellValue(workSheet, cnt++, 1, Daltalix.Common.Utility.LocalizeString("TransmitAntenna", resourceManager));
				editor.SetCellValue(workSheet, cnt, 1, Daltalix.Common.Utility.LocalizeString("Bottom", resourceManager));
				editor.SetCellValue(workSheet, cnt++, 2, transmittAntenna.BottomString);
				editor.SetCellValue(workSheet, cnt, 1, Daltalix.Common.Utility.LocalizeString("Middle", resourceManager));
				editor.SetCellValue(workSheet, cnt++, 2, transmittAntenna.MiddleString);
				editor.SetCellValue(workSheet, cnt, 1, Daltalix.Common.Utility.LocalizeString("Top", resourceManager));
				editor.SetCellValue(workSheet, cnt++, 2, transmittAntenna.TopString);
				cnt++;

				WriteParameterFile(workSheet, (Params) measSettings.Limit, ref cnt);
				cnt++;
				cnt++;

				// This cast assumes the settings object is a MeasurementSettingsPA.
				GenericPlugin protectiveAttenuator = (GenericPlugin) ((MeasurementSettingsPA) measSettings).ProtectiveAttenuator;
				if (protectiveAttenuator.getCustomName() != "None")
				{
					// The attenuator's factor sheet is written before its name row, and the file
					// name is then looked up under the localized attenuator name.
					WriteFactorDataInvariant(protectiveAttenuator, protectiveattenuatorWorkSheet, typeof (ProtectiveAttenuatorWrapper));

					string attenuatorName = Daltalix.Common.Utility.LocalizeString(protectiveAttenuator.getName(), resourceManager);
					editor.SetCellValue(workSheet, cnt++, 1, attenuatorName);
					editor.SetCellValue(workSheet, cnt, 1, Daltalix.Common.Utility.LocalizeString("File", resourceManager));
					editor.SetCellValue(workSheet, cnt++, 2, factorFileNames[attenuatorName]);
				}
			}
		}

		/// <summary>
		/// Writes the transmitter settings first and then the receiver settings, both taken from
		/// the same measurement settings.
		/// </summary>
		protected void WriteDeviceSettingsSheets()
		{
			PluginSettings pl;

			pl = (PluginSettings) pluginSettings;

			WriteDeviceSettings("Transmitter", 
				(DeviceSettings) ((MeasurementSettings) pl.MeasurementSettings).Transmitter);

			WriteDeviceSettings("Receiver",
				(DeviceSettings) ((MeasurementSettings) pl.MeasurementSettings).Receiver);
		}

		/// <summary>
		/// Chooses the antenna factor sheets by standard. NSA methods keep the separate transmit
		/// and receive sheets and fill each one whose factor name is not "None". ARC and Site
		/// Reference write the free-space factor to the shared sheet and delete the two separate
		/// sheets.
		/// </summary>
		protected void WriteFactorsDataSheets()
		{
			MeasurementSettings msmntSettings;
			string standard;

			msmntSettings = (MeasurementSettings) ((PluginSettings) pluginSettings).MeasurementSettings;
			standard = ((SettingsParameterWrapper) new SettingsGroupWrapper((XmlElement) msmntSettings.ScanNorm).GetParameter("Standard")).Value.ToString();

			if (standard == "CISPR 16-1-4 (NSA method)" || standard == "CISPR 16-1-4 ed.2-2007 (NSA method)")
			{
				// When the factor is "None", the sheet is not filled but is still kept in the
				// workbook.
				if (((GenericPlugin) msmntSettings.TransmitAntennaFactor).getCustomName() != "None")
				{
					WriteFactorData((GenericPlugin) msmntSettings.TransmitAntennaFactor, aftxWorkSheet, typeof (AFWrapper));
				}

				if (((GenericPlugin) msmntSettings.ReceiveAntennaFactor).getCustomName() != "None")
				{
					WriteFactorData((GenericPlugin) msmntSettings.ReceiveAntennaFactor, afrxWorkSheet, typeof (AFWrapper));
				}
			}

			if (standard == "ARC Transmission Loss Method" ||
			    standard == "CISPR 16-1-4 (Site Reference)" ||
			    standard == "CISPR 16-1-4 ed.2-2007 (Site Reference)")
			{
				WriteFactorData((GenericPlugin) msmntSettings.SiteReferenceFreeSpaceFactor, otherafWorkSheet, typeof (AFWrapper));
				editor.DeleteSheet(afrxWorkSheet);
				editor.DeleteSheet(aftxWorkSheet);
			}
			else
			{
				editor.DeleteSheet(otherafWorkSheet);
			}
		}
    }
}
