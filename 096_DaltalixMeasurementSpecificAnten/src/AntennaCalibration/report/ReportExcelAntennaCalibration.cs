/*
 * Builds an Excel calibration report for one antenna from a macro-enabled template packed in the
 * assembly. The template is written to disk and opened through a COM editor. CreateAFReport drives
 * the run: it decides which AF, gain, VSWR, balun and evaluation results exist, stores worksheet
 * handles and result IDs in shared fields, then calls WriteSheets, which reads those fields to
 * fill the data tables and the Antcal summary. Sheets to keep are collected in toPreserve, and
 * every sheet not added there before removeNotusedSheets runs is deleted at the end.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Xml;
using Daltalix.Common;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Specific.AntennaCalibration.antennas;
using Daltalix.Measurement.Specific.AntennaCalibration.setingwrappers;
using Daltalix.Measurement.Specific.AntennaCalibration.settingsclasses;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Settings.settingswrappers;
using Daltalix.Plugins;

#endregion

namespace Daltalix.Measurement.Specific.AntennaCalibration.report
{
  /// <summary>
  /// This Class is used to create a report for AF measurement. 
  /// The report will be created using Microsoft Excel
  /// </summary>
  public class ReportExcelAntennaCalibration : ReportExcelDM
  {
    #region Constants
    /// <summary>
    /// 
    /// </summary>
    protected const string AF_SHEET = "Freespace AF";
    /// <summary>
    /// 
    /// </summary>
    protected const string ANTCAL_SHEET = "Antcal";
    /// <summary>
    /// 
    /// </summary>
    protected const string EQUIPMENT_SHEET = "Equipment";
    /// <summary>
    /// 
    /// </summary>
    protected const string BALUN_SHEET = "Balun Imbalance";
    /// <summary>
    /// 
    /// </summary>
    protected const string EVALTPL_SHEET = "EvalTpl";
    /// <summary>
    /// 
    /// </summary>
    protected const string MEASUREMENT_SETTINGS_AF_SHEET = "Measurement Settings_AF";
    /// <summary>
    /// 
    /// </summary>
    protected const string MEASUREMENT_SETTINGS_BALUN_SHEET = "Measurement Settings_BAL";
    /// <summary>
    /// 
    /// </summary>
    protected const string MEASUREMENT_SETTINGS_SHEET_PREFIX = "Measurement Settings_";
    /// <summary>
    /// 
    /// </summary>
    protected const string MEASUREMENT_SETTINGS_VSWR_SHEET = "Measurement Settings_VSWR";
    /// <summary>
    /// 
    /// </summary>
    protected const string SHEET_COPY_SUFIX = " (2)";
    /// <summary>
    /// 
    /// </summary>
    protected const string VSWR_SHEET = "VSWR";
    /// <summary>
    /// 
    /// </summary>
    protected const string GAIN_SHEET = "Gain";
    #endregion//Constants

    #region Data members

    /// <summary>
    /// 
    /// </summary>
    protected string afResultID;
    /// <summary>
    /// 
    /// </summary>
    protected object afWorkSheet;
    /// <summary>
    /// 
    /// </summary>
    protected string gainResultID;
    /// <summary>
    /// 
    /// </summary>
    protected object gainWorksheet; 
    /// <summary>
    /// 
    /// </summary>
    protected object antcalWorkSheet;
    /// <summary>
    /// 
    /// </summary>
    protected int antennaIndex;
    /// <summary>
    /// 
    /// </summary>
    protected int gainIndex;
    /// <summary>
    /// 
    /// </summary>
    protected int resultsIndex;
    /// <summary>
    /// 
    /// </summary>
    protected AntennaSettingsWrapper antennaSettings;
    /// <summary>
    /// 
    /// </summary>
    protected AntennaSettingsWrapper TXantennaSettings;
    /// <summary>
    /// 
    /// </summary>
    protected AntennaSettingsWrapper RXantennaSettings;
    /// <summary>
    /// 
    /// </summary>
    protected string balunResultID;
    /// <summary>
    /// 
    /// </summary>
    protected object balunWorkSheet;
    /// <summary>
    /// 
    /// </summary>
    protected Dictionary<string, AFMeasurementSettings> evalData;
    /// <summary>
    /// 
    /// </summary>
    protected List<object> evalWorkSheets;
    /// <summary>
    /// 
    /// </summary>
    protected object msAFWorkSheet;
    /// <summary>
    /// 
    /// </summary>
    protected object msBALUNWorkSheet;
    /// <summary>
    /// 
    /// </summary>
    protected List<object> msEvalWorkSheets;
    /// <summary>
    /// 
    /// </summary>
    protected object msVSWRWorkSheet;
    /// <summary>
    /// 
    /// </summary>
    protected string vswrID;
    /// <summary>
    /// 
    /// </summary>
    protected object vswrWorkSheet;
    /// <summary>
    /// 
    /// </summary>
    protected bool writeAF;
    /// <summary>
    /// 
    /// </summary>
    protected bool writeBalun;
    /// <summary>
    /// 
    /// </summary>
    protected bool writeVSWR;
    /// <summary>
    /// 
    /// </summary>
    protected bool writeGain;
    /// <summary>
    /// 
    /// </summary>
    protected MeasurementSettingsAV measurementSettings;
    /// <summary>
    /// 
    /// </summary>
    protected List<object> toPreserve;

    #endregion//Data members

    #region Constructor

    /// <summary>
    /// Default constructor
    /// </summary>
    public ReportExcelAntennaCalibration()
    {
      // The three indexes start at -1, meaning nothing is selected. writeAF and writeGain both
      // require their index to be above -1.
      resourceManager = Loader.getLanguageResource();
      antennaIndex = -1;
      gainIndex = -1;
      resultsIndex = -1;
      toPreserve = new List<object>();
      // Creating the COM editor is the step that needs Excel installed. A COMException here is
      // rethrown as a plain Exception with a readable message, so callers see no COMException from
      // this constructor.
      try
      {
        editor = new XLSEditorMicrosoft();
      }
      catch (COMException)
      {
        throw new Exception("Can't load MS Excel COM object needed for report creation.");
      }
    }

    /// <summary>
    /// Report of the plug-in's measurement for one antenna (an index of frmAFReport.AntennaIndexes)
    /// </summary>
    public ReportExcelAntennaCalibration(GenericSettings pluginSettings, int antennaIndex, int gainIndex) : this()
    {
      // Chains to the default constructor first, so the editor and resources exist before the
      // settings and indexes are stored. antennaIndex selects the AF results and gainIndex the
      // gain results, and either may be -1.
      this.pluginSettings = pluginSettings;
      this.antennaIndex = antennaIndex;
      this.gainIndex = gainIndex;
    }

    #endregion//Constructor

    #region Methods

    #region Abstract methods realisation

    /// <summary>
    /// 
    /// </summary>
    /// <param name="workSheet"></param>
    /// <param name="row"></param>
    /// <param name="rfWrapper"></param>
    /// <param name="step"></param>
    /// <returns></returns>
    protected int WriteFRandStep(object workSheet, int row, FrequencyRangeWrapper rfWrapper, Params step)
    {      
      // Writes the range label in column 1 and the start-stop text in column 2 of the same row.
      // The post-increment on the second call moves to the next row only after both cells are
      // written.
      editor.SetCellValue(workSheet, row, 1, Daltalix.Common.Utility.LocalizeString("FrequencyRange", resourceManager));
      editor.SetCellValue(workSheet, row++, 2, string.Concat(rfWrapper.Start, rfWrapper.StartUnit, " - ", rfWrapper.Stop, rfWrapper.StopUnit));      
      // Leaves one empty row before the parameter block. For example, starting at row 5, the range
      // goes on row 5 and the parameter file starts on row 7.
      row++;
      WriteParameterFile(workSheet, step, ref row);
      // WriteParameterFile advances row through its ref argument, and three more rows are added
      // after it. For example, if it leaves row at 10, the method returns 13.
      row++;
      row++;
      row++;
      return row;
    }

    #region Report creation

    /// <summary>
    /// 
    /// </summary>
    /// <param name="measurementSettings"></param>
    /// <param name="dataSet"></param>
    public void CreateAFReport(MeasurementSettingsAV measurementSettings, DataSet dataSet)
    {     
      // reportFinished stays false unless every step in the try block succeeds, so callers that
      // check it can see a failed run.
      this.reportFinished = false;
      this.measurementSettings = measurementSettings;
      try
      {
        // Handles are cleared so that sheets this run does not select stay null.
        // WriteTableDataWithUncertainty and WriteDataTableHeader return at once on a null
        // worksheet, so those sheets are skipped.
        afWorkSheet = null;
        gainWorksheet = null;
        vswrWorkSheet = null;
        msVSWRWorkSheet = vswrWorkSheet;
        balunWorkSheet = null;
        msBALUNWorkSheet = null;
        // The shared results index is the larger of the two, so one selected index is enough. For
        // example, antennaIndex -1 with gainIndex 1 gives 1, which picks A2settings and the second
        // trace ID below.
        resultsIndex = Math.Max(antennaIndex, gainIndex);

        // Data lookups take the zero-based index plus one, so antenna 0 is queried as 1. AF also
        // needs a selected antenna index, VSWR and balun depend only on data for resultsIndex, and
        // gain only on a Gain table existing.
        writeAF = DataUtils.ReportDataExists(dataSet, MEASUREMENT_TYPE.AF, antennaIndex + 1, -1) && antennaIndex > -1;
        writeVSWR = DataUtils.ReportDataExists(dataSet, MEASUREMENT_TYPE.VSWR, resultsIndex + 1, -1);
        writeBalun = DataUtils.ReportDataExists(dataSet, MEASUREMENT_TYPE.BALUN, resultsIndex + 1, -1);
        writeGain = dataSet.Tables.Contains(GAIN_SHEET) && gainIndex > -1;

        // Only the extended settings type carries evaluation settings. For any other type,
        // evalData is not assigned here.
        if (this.measurementSettings is MeasurementSettingsAVBE)
        {
          evalData = this.GetEvalDataToReport(((MeasurementSettingsAVBE)this.measurementSettings).EvalMeasurementSettings, dataSet);
        }


        // Picks one of three antenna setting elements by resultsIndex, so resultsIndex must be 0,
        // 1 or 2. The wrapper built from it supplies the antenna type and model used in
        // WriteSheets and the antenna fields of the Antcal sheet.
        XmlElement set = new XmlElement[] {measurementSettings.AntennasSettings.A1settings,
                                           measurementSettings.AntennasSettings.A2settings, 
                                           measurementSettings.AntennasSettings.A3settings}[resultsIndex];

        antennaSettings = new AntennaSettingsWrapper(set);

        // Trace IDs come from the Positions table and are indexed by resultsIndex. The AF and gain
        // result table names are that ID with '_r' or '_gain' appended.
        DataTable traces = (DataTable)dataSet.Tables["Positions"];
        List<string> traceIDs = Data.GetTraceIDsForMeasurement(traces, "AF");

        //AF - reports
        afResultID = string.Format("{0}{1}", traceIDs[resultsIndex], "_r");
        //Gain - reports
        gainResultID = string.Format("{0}{1}", traceIDs[resultsIndex], "_gain");

        // The embedded template is written to templatePath before opening, so the editor works on
        // a fresh copy on disk each run.
        FileOperations.WriteStreamToFile(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Daltalix.Measurement.Specific.AntennaCalibration.report.reporttemplate.xlsm"), templatePath);
        editor.OpenFile(templatePath);

        // Antcal, Measurement Info and Equipment are kept in every report. Each optional sheet
        // below is added only when its measurement is reported.
        toPreserve.Add(editor.GetSheet(ANTCAL_SHEET));
        toPreserve.Add(editor.GetSheet("Measurement Info"));
        toPreserve.Add(editor.GetSheet(EQUIPMENT_SHEET));
        antcalWorkSheet = editor.GetSheet(ANTCAL_SHEET);

        // Same test as writeGain, evaluated again: the gain sheet is kept only when the Gain table
        // exists and a gain index was given.
        if (dataSet.Tables.Contains(GAIN_SHEET) && gainIndex > -1)
        {
          gainWorksheet = editor.GetSheet(GAIN_SHEET);
          toPreserve.Add(editor.GetSheet(GAIN_SHEET));        
        }
        if (writeAF)
        {
          afWorkSheet = editor.GetSheet(AF_SHEET);
          toPreserve.Add(editor.GetSheet(AF_SHEET));
        }
        // The AF measurement settings sheet serves both AF and gain, so it is kept when either is
        // written.
        if (writeAF || writeGain)
        {
          msAFWorkSheet = editor.GetSheet(MEASUREMENT_SETTINGS_AF_SHEET);
          toPreserve.Add(editor.GetSheet(MEASUREMENT_SETTINGS_AF_SHEET));
        }
        if (writeVSWR)
        {
          // VSWR takes its own trace ID list from the same Positions table. vswrID then names both
          // the result table and the default trace lookup in WriteSheets.
          traceIDs = Data.GetTraceIDsForMeasurement(traces, VSWR_SHEET);
          this.vswrID = traceIDs[resultsIndex];
          vswrWorkSheet = editor.GetSheet(VSWR_SHEET);
          msVSWRWorkSheet = editor.GetSheet(MEASUREMENT_SETTINGS_VSWR_SHEET);
          toPreserve.Add(editor.GetSheet(VSWR_SHEET));
          toPreserve.Add(editor.GetSheet(MEASUREMENT_SETTINGS_VSWR_SHEET));
        }
        if (writeBalun)
        {
          // Balun result IDs come from a fixed list indexed by the same resultsIndex.
          balunResultID = Constants.GetBalunResultIDs()[resultsIndex];
          balunWorkSheet = editor.GetSheet(BALUN_SHEET);
          msBALUNWorkSheet = editor.GetSheet(MEASUREMENT_SETTINGS_BALUN_SHEET);
          toPreserve.Add(editor.GetSheet(BALUN_SHEET));
          toPreserve.Add(editor.GetSheet(MEASUREMENT_SETTINGS_BALUN_SHEET));
        }
        // Must run before removeNotusedSheets, since it adds the evaluation sheets to toPreserve
        // and deletes the template sheet itself.
        this.CreateEvaluationWorkSheets(evalData);
        this.measurementInfoWorksheet = editor.GetSheet("Measurement Info");
        this.protectiveattenuatorWorkSheet = editor.GetSheet("Protective Attenuator");
        // The order matters. Data is written while all template sheets still exist, the AF sheet
        // is renamed after writing, and only then are unpreserved sheets removed and the Antcal
        // sheet made active.
        this.UpdateUI();
        this.WriteSheets(measurementSettings);
        if (afWorkSheet != null)
          editor.SetSheetName(afWorkSheet, GetAFLabel());
        this.removeNotusedSheets();
        editor.ActivateSheet(this.antcalWorkSheet);
        reportFinished = true;
      }
      catch (Exception exc)
      {
        // On any failure the Excel instance is shut down, a localized message with the exception
        // text is shown, and the error is logged. Nothing is rethrown, so callers learn of failure
        // only through reportFinished.
        editor.Quit();
        Messages.Error(Daltalix.Common.Utility.LocalizeString("errReportCreation", resourceManager) + Environment.NewLine + exc.Message);
        Log.Error("Report creation error.", exc);
      }
      finally
      {
        // Runs on success and failure alike, closing the progress splash that WriteSheets opens.
        SplashProgress.CloseSplash();
      }
    }

    /// <summary>
    /// 
    /// </summary>
    protected void removeNotusedSheets()
    {
      //Collect notused sheets...
      List<object> sheetsToDelete = new List<object>();
      // Candidates are gathered into a separate list before any deletion, so the sheet collection
      // is not changed while it is being enumerated.
      foreach (var sheet in editor.GetSheets())
      {
        // A sheet survives only if it is found in toPreserve. Everything else in the template,
        // including settings sheets for measurements not reported, is deleted.
        if (!toPreserve.Contains(sheet))
        {
          sheetsToDelete.Add(sheet);
        }
      }
      foreach (var sheet in sheetsToDelete)
      {
        editor.DeleteSheet(sheet);
      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    protected string GetAFLabel()
    {
      // The description's Method parameter decides the AF sheet name. Method text starting with
      // 'ANSI' gives 'Freespace AF'; any other text, or no AF sheet, gives 'AF'.
      MeasurementDescriptionWrapper descriptionWrapper = new MeasurementDescriptionWrapper(this.pluginSettings.Description);
      if (afWorkSheet != null)
        if (descriptionWrapper.Method.Value.ToString().StartsWith("ANSI"))
          return AF_SHEET;

      return "AF";
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="evalData"></param>
    protected void CreateEvaluationWorkSheets(Dictionary<string, AFMeasurementSettings> evalData)
    {
      // Both lists are reset on each call, so their counts reflect only this run. WriteAntcalSheet
      // writes evalWorkSheets.Count, and WriteEvaluationResults indexes into the list.
      evalWorkSheets = new List<object>();
      msEvalWorkSheets = new List<object>();
      // The template sheet is deleted at the end even when there is no evaluation data, so it
      // never appears in a finished report.
      object templateSheet = editor.GetSheet(EVALTPL_SHEET);
      if (evalData != null)
      {
        // Each new sheet is placed after the previous one, keeping ΔAF1, ΔAF2 and so on in order.
        // The settings sheets chain the same way, starting after the balun settings sheet.
        object lastAddedSheet = templateSheet;
        object lastAddedMSSheet = editor.GetSheet(MEASUREMENT_SETTINGS_BALUN_SHEET);
        int i = 1;
        foreach (KeyValuePair<string, AFMeasurementSettings> pair in evalData)
        {
          // Names are numbered by position in evalData, not by the dictionary key: three entries
          // give ΔAF1, ΔAF2 and ΔAF3.
          var name = "ΔAF" + i;
          // Excel names a copy by appending ' (2)' to the source name, so the new copy is fetched
          // as 'EvalTpl (2)'. Renaming it right away frees that name for the next iteration's
          // copy.
          editor.CopySheet(templateSheet, Type.Missing, lastAddedSheet);
          lastAddedSheet = editor.GetSheet("EvalTpl (2)");
          editor.SetSheetName(lastAddedSheet, name);
          evalWorkSheets.Add(lastAddedSheet);
          // Each evaluation gets its own settings sheet named with the prefix, e.g. 'Measurement
          // Settings_ΔAF1'. Both new sheets go into toPreserve so the final cleanup keeps them.
          lastAddedMSSheet = editor.AddSheet(MEASUREMENT_SETTINGS_SHEET_PREFIX + name, lastAddedMSSheet);
          toPreserve.Add(lastAddedSheet);
          toPreserve.Add(lastAddedMSSheet);
          msEvalWorkSheets.Add(lastAddedMSSheet);
          i++;
        }
      }
      editor.DeleteSheet(templateSheet);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="measurementSettings"></param>
    protected virtual void WriteSheets(MeasurementSettingsAV measurementSettings)
    {
      Antenna ant;

      // Opens the progress splash that CreateAFReport closes in its finally block. Progress is
      // then set to 15, 30, 45, 60, 75 and 100 as each group of sheets is written.
      SplashProgress.StartSplash(this.resourceManager.GetString("CreatingReport") + " ...");
      // The antenna definition is looked up by the selected antenna's type and model. Its
      // uncertainty objects supply the third column of the AF, gain, VSWR and balun tables.
      ant = AntcalDefinitionsWrapper.GetInstance().GetAntenna((string)antennaSettings.TypeParameter.Value, (string)antennaSettings.ModelParameter.Value);

      this.WriteMeasurementInfo(measurementInfoWorksheet);

      SplashProgress.SetProgress(15);

      // Data is written from row 2, and the header goes on row 1 afterwards. Both calls do nothing
      // when the worksheet is null, so unselected sheets need no separate check.
      this.WriteTableDataWithUncertainty(1, afWorkSheet, 2, afResultID, (DataSet)this.pluginSettings.Data, true, ant.UncertaintyAF);
      this.WriteDataTableHeader(afWorkSheet, new string[] { "f [MHz]", "AF [dB/m]", "U [dB]" });

      // The gain table reads trace 1 of the '_gain' result table and uses the antenna's AF
      // uncertainty for its third column.
      this.WriteTableDataWithUncertainty(1, gainWorksheet, 2, gainResultID, (DataSet)this.pluginSettings.Data, true, ant.UncertaintyAF);
      this.WriteDataTableHeader(gainWorksheet, new string[] { "f [MHz]", "G [dBi]", "U [dB]" });

      SplashProgress.SetProgress(30);

      if (vswrWorkSheet != null)
      {
        // VSWR reads the trace that the Traces data marks as default for vswrID, instead of trace
        // 1 as the other tables do.
        int traceNo = Data.GetDefaultTraceNumber(vswrID, (DataSet)this.pluginSettings.Data, "Traces");
        this.WriteTableDataWithUncertainty(traceNo, vswrWorkSheet, 2, vswrID, (DataSet)this.pluginSettings.Data, true, ant.UncertaintyVSWR);
      }

      SplashProgress.SetProgress(45);

      // Writes only when balunWorkSheet was set, that is when writeBalun was true.
      this.WriteTableDataWithUncertainty(1, balunWorkSheet, 2, balunResultID, (DataSet)this.pluginSettings.Data, true, ant.UncertaintyBalun);
      this.WriteDataTableHeader(balunWorkSheet, new string[] { "f [MHz]", "Symmetry [dB]", "U [dB]" });

      SplashProgress.SetProgress(60);

      // Evaluation results and the Antcal summary are written after the data tables. The Antcal
      // sheet reads the write flags and evalWorkSheets.Count set earlier.
      this.WriteEvaluationResults(evalData, ant);

      this.WriteMeasurementSettings(measurementSettingsWorksheet);

      SplashProgress.SetProgress(75);

      this.WriteAntcalSheet(antcalWorkSheet, measurementSettings);

      SplashProgress.SetProgress(100);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="workSheet"></param>
    protected override void WriteMeasurementInfo(object workSheet)
    {
      // Returns without writing when the settings or the sheet are missing.
      if (this.pluginSettings == null)
        return;
      if (workSheet == null)
        return;
      int row = 1;
      SettingsGroupWrapper group = new SettingsGroupWrapper(this.pluginSettings.Description);
      // Row 1 holds program and antenna-definition version labels in columns 1-2 and 4-5. The
      // description parameters then fill one row each from row 2, with the name in column 1 and
      // the value text in column 2.
      this.editor.SetCellValue(workSheet, row, 1, "Daltalix 10");
      this.editor.SetCellValue(workSheet, row, 2, AppConstants.VERSION_AND_BUILD);
      this.editor.SetCellValue(workSheet, row, 4, "Ancaldef");
      this.editor.SetCellValue(workSheet, row, 5, this.measurementSettings.AntennasSettings.AntennasDefinitions.Version);
      row++;
      foreach (var description in group.Parameters)
      {
        this.editor.SetCellValue(workSheet, row, 1, description.Name);
        this.editor.SetCellValue(workSheet, row, 2, description.Value.ToString());
        row++;
      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="evalData"></param>
    /// <param name="antenna"></param>
    protected void WriteEvaluationResults(Dictionary<string, AFMeasurementSettings> evalData, Antenna antenna)
    {
      // Each evaluation trace name is built from the entry key and the antenna number (zero-based
      // index plus one), with '_r' appended, matching the result naming in CreateAFReport.
      if (evalData != null)
      {
        int i = 0;
        foreach (KeyValuePair<string, AFMeasurementSettings> pair in evalData)
        {
          var traceName = string.Format("{0}{1}", Constants.CreateEvalPositionID(pair.Key, antennaIndex + 1), "_r");
          // The counter walks evalData alongside evalWorkSheets, which CreateEvaluationWorkSheets
          // filled by iterating the same dictionary, so entry i lands on sheet ΔAF(i+1). The count
          // check skips an entry that has no sheet instead of throwing.
          if (evalWorkSheets.Count > i)
          {
            object workSheet = evalWorkSheets[i];
            // The third caption is empty because evaluation sheets get no uncertainty column.
            // WriteTableData fills the data from row 2.
            this.WriteDataTableHeader(workSheet, new string[] { "f [MHz]", "Deviation [dB]", "" });
            this.WriteTableData(1, workSheet, 2, 2, traceName, (DataSet)this.pluginSettings.Data, true);
          }
          i++;
        }
      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="worksheet"></param>
    /// <param name="captions"></param>
    protected void WriteDataTableHeader(object worksheet, string[] captions)
    {
      // Captions go on row 1, one per column starting at column 1, so three captions fill A1, B1
      // and C1. A null sheet or a null array writes nothing.
      int i = 0;
      if (worksheet != null)
      {
        if (captions != null)
        {
          while (i < captions.Length)
          {
            editor.SetCellValue(worksheet, 1, i + 1, captions[i]);
            i++;
          }
        }
      }
    }
    #endregion//Abstract methods realisation
    #endregion//Methods

    /// <summary>
    /// 
    /// </summary>
    protected override void UpdateUI()
    {
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="workSheet"></param>
    /// <param name="measurementSettings"></param>
    protected virtual void WriteAntcalSheet(object workSheet, MeasurementSettingsAV measurementSettings)
    {
      // Fills the summary sheet at cell positions taken from FieldPositions, and returns early
      // when the settings or the sheet are missing.
      if (this.pluginSettings == null)
        return;
      if (workSheet == null)
        return;

      MeasurementDescriptionWrapper desc = new MeasurementDescriptionWrapper(this.pluginSettings.Description);

      editor.SetCellValue(workSheet, FieldPositions.Method.Row, FieldPositions.Method.Col, desc.Method.Value);
      // The per-type flags are written as the numbers 1 or 0 rather than booleans, next to the
      // number of evaluation sheets created.
      editor.SetCellValue(workSheet, FieldPositions.AFNo.Row, FieldPositions.AFNo.Col, writeAF ? 1 : 0);
      editor.SetCellValue(workSheet, FieldPositions.GainNo.Row, FieldPositions.GainNo.Col, writeGain ? 1 : 0);
      editor.SetCellValue(workSheet, FieldPositions.VSWRNo.Row, FieldPositions.VSWRNo.Col, writeVSWR ? 1 : 0);
      editor.SetCellValue(workSheet, FieldPositions.BalunNo.Row, FieldPositions.BalunNo.Col, writeBalun ? 1 : 0);
      editor.SetCellValue(workSheet, FieldPositions.EvalNo.Row, FieldPositions.EvalNo.Col, evalWorkSheets.Count);

      editor.SetCellValue(workSheet, FieldPositions.Site.Row, FieldPositions.Site.Col, desc.Site.Value);
      editor.SetCellValue(workSheet, FieldPositions.OrderNo.Row, FieldPositions.OrderNo.Col, desc.OrderNoParameter.Value);
      editor.SetCellValue(workSheet, FieldPositions.Report.Row, FieldPositions.Report.Col, desc.CertNoParameter.Value);
      editor.SetCellValue(workSheet, FieldPositions.Engineer.Row, FieldPositions.Engineer.Col, desc.EngineerParameter.Value);
      editor.SetCellValue(workSheet, FieldPositions.DateCalibration.Row, FieldPositions.DateCalibration.Col, desc.CalDateParameter.Value);
      // The report date is today's date in the current culture's short format. The calibration
      // date comes from the description.
      editor.SetCellValue(workSheet, FieldPositions.DateReport.Row, FieldPositions.DateReport.Col, DateTime.Today.Date.ToShortDateString());
      // Temperature and humidity get their unit appended as text, so these cells hold strings. For
      // example, a value of 23 becomes '23°C'.
      editor.SetCellValue(workSheet, FieldPositions.SiteTemperature.Row, FieldPositions.SiteTemperature.Col, desc.SiteTemperatureParameter.Value + "°C");
      editor.SetCellValue(workSheet, FieldPositions.SiteHumidity.Row, FieldPositions.SiteHumidity.Col, desc.SiteHumidityParameter.Value + " %");
      editor.SetCellValue(workSheet, FieldPositions.ControlTemperature.Row, FieldPositions.ControlTemperature.Col, desc.ControlTemperatureParameter.Value + "°C");
      editor.SetCellValue(workSheet, FieldPositions.ControlHumidity.Row, FieldPositions.ControlHumidity.Col, desc.ControlHumidityParameter.Value + " %");
      editor.SetCellValue(workSheet, FieldPositions.CustomerAddress.Row, FieldPositions.CustomerAddress.Col, desc.CustomerAddressParameter.Value);

      // shift moves every row from the receiver down by one when a transmitter name is written.
      // For example, Receiver.Row 20 becomes 21.
      int shift = 0;
      if (measurementSettings.Transmitter.Name != "[None]")
      {
        editor.SetCellValue(workSheet, FieldPositions.Transmiter.Row, FieldPositions.Transmiter.Col, measurementSettings.Transmitter.Name);
        shift = 1;
      }
      editor.SetCellValue(workSheet, (int)FieldPositions.Receiver.Row + shift, FieldPositions.Receiver.Col, measurementSettings.Receiver.Name);
      editor.SetCellValue(workSheet, (int)FieldPositions.Mast.Row + shift, FieldPositions.Mast.Col, measurementSettings.Mast.Name);

      // shift is passed by reference. The auxiliary-antenna rows use its current value, and a
      // balun auxiliary antenna adds one more, so with both a transmitter and a balun antenna the
      // cable, attenuator and software rows move down by two.
      this.WriteAuxiliaryAntennaSNs(workSheet, measurementSettings, ref shift);

      editor.SetCellValue(workSheet, (int)FieldPositions.TransmitCable.Row + shift, FieldPositions.TransmitCable.Col, desc.TransmitCableParameter.Value);
      editor.SetCellValue(workSheet, (int)FieldPositions.ReceiveCable.Row + shift, FieldPositions.ReceiveCable.Col, desc.ReceiveCableParameter.Value);
      editor.SetCellValue(workSheet, (int)FieldPositions.TransmitAttenuator.Row + shift, FieldPositions.TransmitAttenuator.Col, desc.TransmitAttenuatorParameter.Value);
      editor.SetCellValue(workSheet, (int)FieldPositions.ReceiveAttenuator.Row + shift, FieldPositions.ReceiveAttenuator.Col, desc.ReceiveAttenuatorParameter.Value);
      editor.SetCellValue(workSheet, (int)FieldPositions.DaltalixSW.Row + shift, FieldPositions.DaltalixSW.Col, "E0920");

      // Antenna fields are written at fixed positions without shift, from the wrapper chosen by
      // resultsIndex.
      editor.SetCellValue(workSheet, FieldPositions.AntennaImpedance.Row, FieldPositions.AntennaImpedance.Col, antennaSettings.ImpedanceParameter.Value);
      editor.SetCellValue(workSheet, FieldPositions.AntennaType.Row, FieldPositions.AntennaType.Col, antennaSettings.TypeParameter.Value);
      editor.SetCellValue(workSheet, FieldPositions.AntennaModel.Row, FieldPositions.AntennaModel.Col, antennaSettings.ModelParameter.Value);
      editor.SetCellValue(workSheet, FieldPositions.AntennaSerialNumber.Row, FieldPositions.AntennaSerialNumber.Col, antennaSettings.SnParameter.Value);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="workSheet"></param>
    /// <param name="measurementSettings"></param>
    /// <param name="shift"></param>
    protected virtual void WriteAuxiliaryAntennaSNs(object workSheet, MeasurementSettingsAV measurementSettings, ref int shift)
    {
      // Gathers the two antennas other than the one being reported, in A1, A2, A3 order.
      // resultsIndex 1 gives A1 then A3; resultsIndex 0 gives A2 then A3.
      AntennaSettingsWrapper[] antennas = new AntennaSettingsWrapper[2];
      int i = 0;
      for (int j = 0; j < 3; j++)
      {
        // Skipping the reported antenna keeps i at most 2, matching the array size. A3 is taken
        // only when its settings exist, so the second slot can stay null.
        if (j == resultsIndex)
          continue;
        if (j == 0)
        {
          antennas[i++] = new AntennaSettingsWrapper(measurementSettings.AntennasSettings.A1settings);
        }
        else if (j == 1)
        {
          antennas[i++] = new AntennaSettingsWrapper(measurementSettings.AntennasSettings.A2settings);
        }
        else if (measurementSettings.AntennasSettings.A3settings != null)
        {
          antennas[i++] = new AntennaSettingsWrapper(measurementSettings.AntennasSettings.A3settings);
        }
      }

      editor.SetCellValue(workSheet, (int)FieldPositions.AuxiliaryAntenna1.Row + shift, FieldPositions.AuxiliaryAntenna1.Col, antennas[0].ModelParameter.Value);
      editor.SetCellValue(workSheet, (int)FieldPositions.AuxiliaryAntenna1.Row + shift, FieldPositions.AuxiliaryAntenna1SN.Col, antennas[0].SnParameter.Value);
      // The second auxiliary antenna is written only when A3 settings exist. Otherwise the second
      // slot may be null and is not read.
      if (measurementSettings.AntennasSettings.A3settings != null)
      {
        editor.SetCellValue(workSheet, (int)FieldPositions.AuxiliaryAntenna2.Row + shift, FieldPositions.AuxiliaryAntenna2.Col, antennas[1].ModelParameter.Value);
        editor.SetCellValue(workSheet, (int)FieldPositions.AuxiliaryAntenna2.Row + shift, FieldPositions.AuxiliaryAntenna2SN.Col, antennas[1].SnParameter.Value);
      }

      // Only the extended settings type has a balun auxiliary antenna. A type of '-' means none is
      // set, and then no row is written and shift is unchanged.
      if (measurementSettings is MeasurementSettingsAVBE)
      {
        AntennaSettingsWrapper settings = new AntennaSettingsWrapper(((MeasurementSettingsAVBE)measurementSettings).BalunMeasurementSettings.AuxiliaryAntennaSettings);
        if ((string)settings.TypeParameter.Value != "-")
        {
          editor.SetCellValue(workSheet, (int)FieldPositions.AuxiliaryAntennaBalun.Row + shift, FieldPositions.AuxiliaryAntennaBalun.Col, settings.SnParameter.Value);

          // Incrementing shift here moves every row written after this method down by one more.
          shift++;
        }
      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="afMeasurementSettings"></param>
    /// <param name="evalData"></param>
    /// <param name="workSheet"></param>
    /// <param name="row"></param>
    /// <param name="figCounter"></param>
    protected void WriteEvalInfo(AFMeasurementSettings afMeasurementSettings, Dictionary<string, AFMeasurementSettings> evalData, object workSheet, int row, int figCounter)
    {
      // Writes one row per evaluation entry, named ΔAF1, ΔAF2 in iteration order just like the
      // sheet names, with figure numbers counting up from figCounter.
      if (evalData != null)
      {
        AFSettingsWrapper afSettings = new AFSettingsWrapper(afMeasurementSettings);
        // row and figCounter are value parameters, so the caller's copies do not advance. For
        // example, row 10 and figCounter 4 with two entries fill rows 10-11 with figures 4 and 5.
        int i = 1;
        foreach (KeyValuePair<string, AFMeasurementSettings> pair in evalData)
        {
          AFSettingsWrapper evalSettings = new AFSettingsWrapper(pair.Value);
          string name = "ΔAF" + i;
          editor.SetCellValue(workSheet, row, FieldPositions.MeasurementCol, name);
          // Distance and height strings get a space between number and unit before being written.
          // Polarization is written as its text value.
          editor.SetCellValue(workSheet, row, FieldPositions.DistanceCol, UnitConversion.PutSpaceBetweenValueAndUnit(evalSettings.MeasurementDistance.DistanceString));
          editor.SetCellValue(workSheet, row, FieldPositions.PolarizationCol, evalSettings.Polarization.ValueString);
          editor.SetCellValue(workSheet, row, FieldPositions.HeightCol, UnitConversion.PutSpaceBetweenValueAndUnit(evalSettings.TransmittAntennaHeight.ValueString));
          editor.SetCellValue(workSheet, row, FieldPositions.FigureCol, figCounter++);
          row++;
          i++;
        }
      }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="evalMeasurementSettings"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    protected Dictionary<string, AFMeasurementSettings> GetEvalDataToReport(EvalMeasurementSettings evalMeasurementSettings, DataSet data)
    {
      Dictionary<string, AFMeasurementSettings> result = new Dictionary<string, AFMeasurementSettings>();
      // i counts every settings entry from 1, even ones left out, so it is the entry's position in
      // SettingsList rather than its position in the result.
      int i = 0;
      foreach (KeyValuePair<string, AFMeasurementSettings> pair in evalMeasurementSettings.SettingsList)
      {
        i++;
        // An entry is kept only when evaluation data exists for this antenna at that position.
        // With three entries and data at positions 1 and 3, the result holds the first and third,
        // which later become ΔAF1 and ΔAF2. The result is empty, not null, when nothing matches.
        if (DataUtils.ReportDataExists(data, MEASUREMENT_TYPE.EVAL, antennaIndex + 1, i))
        {
          result.Add(pair.Key, pair.Value);
        }
      }

      return result;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="activeTraceNo"></param>
    /// <param name="dataWorksheet"></param>
    /// <param name="startRow"></param>
    /// <param name="tableName"></param>
    /// <param name="dataSet"></param>
    /// <param name="writeXValues"></param>
    /// <param name="uncertainty"></param>
    protected void WriteTableDataWithUncertainty(int activeTraceNo, object dataWorksheet, int startRow, string tableName, DataSet dataSet, bool writeXValues, AntennaUncertainty uncertainty)
    {
      // A null worksheet or a missing table ends the method without writing, which is how
      // measurements that were not selected are skipped.
      if (dataWorksheet != null)
      {
        if (dataSet.Tables.Contains(tableName) == false)
        {
          return;
        }
        DataTable dt = (DataTable)dataSet.Tables[tableName];
        // Trace columns are named by their number as text, so trace 1 reads column '1'. x values
        // come from column 'x', and both are cast straight to double.
        string traceName = activeTraceNo.ToString();

        int row = startRow;

        foreach (DataRow dtRow in dt.Rows)
        {
          double x = (double)dtRow["x"];
          if (writeXValues == true)
            editor.SetCellValue(dataWorksheet, row, 1, x);
          // Column 2 gets the trace value rounded to two decimals. Column 1 gets x only when
          // writeXValues is set.
          double y = Daltalix.Measurement.Settings.Utility.RoundNicely((double)dtRow[traceName], 2);
          editor.SetCellValue(dataWorksheet, row, 2, y);
          row++;
        }
        if (uncertainty != null)
        {
          // A second pass over the same rows fills column 3 from startRow, so each uncertainty
          // lines up with its value.
          row = startRow;
          // An uncertainty named 'VSWR' depends on both frequency and the measured value. It is
          // written as text 'plus/minus', each part formatted to two decimals, for example
          // '0.12/0.10'.
          if (uncertainty.Name == "VSWR")
          {
            foreach (DataRow dtRow in dt.Rows)
            {
              double f = (double)dtRow["x"];
              double val = ((double)dtRow[traceName]);
              var result = uncertainty.GetVSWRUncetaintyValue(f, val);
              string dp = (string)Daltalix.Measurement.Settings.Utility.FormatNumber(result.DeltaPlus, 2);
              string dm = (string)Daltalix.Measurement.Settings.Utility.FormatNumber(result.DeltaMinus, 2);
              editor.SetCellValue(dataWorksheet, row, 3, dp + "/" + dm);
              row++;
            }
          }
          else
          {
            foreach (DataRow dtRow in dt.Rows)
            {
              double x = (double)dtRow["x"];
              // Other uncertainties depend only on frequency and are rounded to two decimals. A
              // NaN result is written as its string form rather than as a number.
              double e = Daltalix.Measurement.Settings.Utility.RoundNicely(uncertainty.GetUncertaintyValue(x), 2);
              if (double.IsNaN(e))
                editor.SetCellValue(dataWorksheet, row, 3, e.ToString());
              else
                editor.SetCellValue(dataWorksheet, row, 3, e);
              row++;
            }
          }
        }
      }
    }

    /// <summary>
    /// 
    /// </summary>
    protected override void WriteFactorsData()
    {
    }

    #endregion
  }
}
