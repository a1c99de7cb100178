namespace Daltalix.Measurement.Plugins.CableLoss
{
    partial class frmCableLoss
    {
        internal static void SetGenericSettingsName(object A_0, object A_1)
        {
            ((Daltalix.Plugins.GenericSettings)A_0).Name = (string)A_1;
        }

        internal static void SetGenericSettingsCustomName(object A_0, object A_1)
        {
            ((Daltalix.Plugins.GenericSettings)A_0).CustomName = (string)A_1;
        }

        internal static bool IsLicenceValidFor(object A_0)
        {
            return ((Daltalix.Plugins.PluginBase)A_0).IsLicenceValid();
        }

        internal static void AddDriverChangedHandler(object A_0, object A_1)
        {
            ((Daltalix.Measurement.Gui.pHWSettings)A_0).DriverChangedEvent += (Daltalix.Measurement.Settings.DriverSelected)A_1;
        }

        internal static void AddHardwareParameterEditedHandler(object A_0, object A_1)
        {
            ((Daltalix.Measurement.Gui.pHWSettings)A_0).ParameterEdited += (Daltalix.Measurement.Settings.ParameterChangedEventHandler)A_1;
        }

        internal static void AddMeasurementParameterEditedHandler(object A_0, object A_1)
        {
            ((Daltalix.Measurement.Gui.pMeasurementSettings)A_0).ParameterEdited += (Daltalix.Measurement.Settings.ParameterChangedEventHandler)A_1;
        }

        internal static void SetImageListSize(object A_0, System.Drawing.Size A_1)
        {
            ((System.Windows.Forms.ImageList)A_0).ImageSize = A_1;
        }

        internal static System.Drawing.Color GetWhiteColor()
        {
            return System.Drawing.Color.White;
        }

        internal static void SetImageListTransparentColor(object A_0, System.Drawing.Color A_1)
        {
            ((System.Windows.Forms.ImageList)A_0).TransparentColor = A_1;
        }

        internal static object GetImageListImages(object A_0)
        {
            return ((System.Windows.Forms.ImageList)A_0).Images;
        }

        internal static void AddImageToCollection(object A_0, object A_1)
        {
            ((System.Windows.Forms.ImageList.ImageCollection)A_0).Add((System.Drawing.Image)A_1);
        }

        internal static void SetButtonImageList(object A_0, object A_1)
        {
            ((System.Windows.Forms.ButtonBase)A_0).ImageList = (System.Windows.Forms.ImageList)A_1;
        }

        internal static void SetButtonImageIndex(object A_0, int A_1)
        {
            ((System.Windows.Forms.ButtonBase)A_0).ImageIndex = A_1;
        }

        internal static void SetMeasurementIgnoreFieldsLock(object A_0, bool A_1)
        {
            ((Daltalix.Measurement.Gui.pMeasurementSettings)A_0).IgnoreFieldsLock = A_1;
        }

        internal static void SetHardwareIgnoreFieldsLock(object A_0, bool A_1)
        {
            ((Daltalix.Measurement.Gui.pHWSettings)A_0).IgnoreFieldsLock = A_1;
        }

        internal static bool IsAdvancedModeEnabled(object A_0)
        {
            return Daltalix.Plugins.PluginBase.IsInAdvancedMode((string)A_0);
        }

        internal static object GetSettingsData(object A_0)
        {
            return ((Daltalix.Measurement.Plugins.CableLoss.PluginSettings)A_0).Data;
        }

        internal static void DrawChartForPosition(object A_0, object A_1, object A_2)
        {
            ((Daltalix.Measurement.Gui.pChartBase)A_0).DrawChart((string)A_1, (System.Collections.ArrayList)A_2);
        }

        internal static void DrawMonitorChart(object A_0, object A_1)
        {
            ((Daltalix.Measurement.Gui.pChartBase)A_0).DrawChartMonitor((Daltalix.Measurement.Settings.IntermediateDataEventArgs)A_1);
        }

        internal static object SwitchChartToMonitor(object A_0)
        {
            return ((Daltalix.Measurement.Gui.pChartBase)A_0).SwitchToMonitorChart();
        }

        internal static bool SetChartActiveTabPage(object A_0, object A_1)
        {
            return ((Daltalix.Measurement.Gui.pChartBase)A_0).SetActiveTabPage((System.Windows.Forms.TabPage)A_1);
        }

        internal static void SetChartPluginRoot(object A_0, object A_1)
        {
            ((Daltalix.Measurement.Plugins.CableLoss.pChart)A_0).PluginRoot = (Daltalix.Measurement.Plugins.CableLoss.frmCableLoss)A_1;
        }

        internal static void SetStartMeasurementPluginRoot(object A_0, object A_1)
        {
            ((Daltalix.Measurement.Plugins.CableLoss.pStartMeasurement)A_0).PluginRoot = (Daltalix.Measurement.Plugins.CableLoss.frmCableLoss)A_1;
        }

        internal static void SetMeasurementSettingsPluginRoot(object A_0, object A_1)
        {
            ((Daltalix.Measurement.Plugins.CableLoss.pMeasurementSettings)A_0).PluginRoot = (Daltalix.Measurement.Plugins.CableLoss.frmCableLoss)A_1;
        }

        internal static bool IsInAdvancedModeStatic()
        {
            return Daltalix.Measurement.Plugins.CableLoss.frmCableLoss.AdvancedMode;
        }

        internal static object GetMeasurementSettings(object A_0)
        {
            return ((Daltalix.Measurement.Plugins.CableLoss.PluginSettings)A_0).MeasurementSettings;
        }

        internal static object GetTransmitter(object A_0)
        {
            return ((MeasurementSettings)A_0).Transmitter;
        }

        internal static object GetDriverPool(object A_0)
        {
            return ((Daltalix.Plugins.PluginBase)A_0).DriverPool;
        }

        internal static void SetHardwareSettingsData(object A_0, object A_1, object A_2, object A_3)
        {
            ((Daltalix.Measurement.Gui.pHWSettings)A_0).SetData((Daltalix.Measurement.Settings.DeviceSettings)A_1, (Daltalix.Hardware.Common.DeviceDriverPool)A_2, (string)A_3);
        }

        internal static object GetReceiver(object A_0)
        {
            return ((MeasurementSettings)A_0).Receiver;
        }

        internal static object GetExecutingAssembly()
        {
            return System.Reflection.Assembly.GetExecutingAssembly();
        }

        internal static object GetManifestResourceStream2(object A_0, object A_1)
        {
            return ((System.Reflection.Assembly)A_0).GetManifestResourceStream((string)A_1);
        }

        internal static object ReadToEndOfReader(object A_0)
        {
            return ((System.IO.TextReader)A_0).ReadToEnd();
        }

        internal static void CloseReader(object A_0)
        {
            ((System.IO.TextReader)A_0).Close();
        }

        internal static void DisposeObject(object A_0)
        {
            ((System.IDisposable)A_0).Dispose();
        }

        internal static object GetPositionsTable(object A_0, object A_1)
        {
            return Daltalix.Measurement.Settings.Data.GetDataTableFromDataset((string)A_0, (System.Data.DataSet)A_1);
        }

        internal static object GetTableRows(object A_0)
        {
            return ((System.Data.DataTable)A_0).Rows;
        }

        internal static object GetRowsEnumerator(object A_0)
        {
            return ((System.Data.InternalDataCollectionBase)A_0).GetEnumerator();
        }

        internal static object GetCurrentRow(object A_0)
        {
            return ((System.Collections.IEnumerator)A_0).Current;
        }

        internal static object GetRowValue(object A_0, object A_1)
        {
            return ((System.Data.DataRow)A_0)[(string)A_1];
        }

        internal static object GetDataSetTables(object A_0)
        {
            return ((System.Data.DataSet)A_0).Tables;
        }

        internal static bool ContainsTable(object A_0, object A_1)
        {
            return ((System.Data.DataTableCollection)A_0).Contains((string)A_1);
        }

        internal static void InitMeasurementWorker(object A_0, object A_1)
        {
            ((Daltalix.Measurement.MsmntLogic.MeasurementWorker)A_0).Init((string)A_1);
        }

        internal static void ComputeWorkerResults(object A_0, object A_1)
        {
            ((Daltalix.Measurement.MsmntLogic.MeasurementWorker)A_0).ComputeResults((string)A_1);
        }

        internal static bool MoveNextEnumerator(object A_0)
        {
            return ((System.Collections.IEnumerator)A_0).MoveNext();
        }

        internal static void SetSettingsData(object A_0, object A_1)
        {
            ((Daltalix.Measurement.Plugins.CableLoss.PluginSettings)A_0).Data = (Daltalix.Common.XDataSet)A_1;
        }

        internal static void UpdatePluginUI(object A_0)
        {
            ((Daltalix.Plugins.PluginBase)A_0).updateUI();
        }

        internal static object GetResourceString(object A_0, object A_1)
        {
            return ((System.Resources.ResourceManager)A_0).GetString((string)A_1);
        }

        internal static object GetExceptionMessage(object A_0)
        {
            return ((System.Exception)A_0).Message;
        }

        internal static object ConcatThreeStrings(object A_0, object A_1, object A_2)
        {
            return (string)A_0 + (string)A_1 + (string)A_2;
        }

        internal static void ShowError(object A_0)
        {
            Daltalix.Common.Messages.Error((string)A_0);
        }

        internal static void LogError(object A_0, object A_1)
        {
            Daltalix.Common.Log.Error((string)A_0, (System.Exception)A_1);
        }

        internal static object GetFrequencyRangeValue(object A_0)
        {
            return ((MeasurementSettings)A_0).FrequencyRange;
        }

        internal static object GetFrequencyStepValue(object A_0)
        {
            return ((MeasurementSettings)A_0).FrequencyStep;
        }

        internal static object ConcatTwoStrings(object A_0, object A_1)
        {
            return (string)A_0 + (string)A_1;
        }

        internal static object GetStartMeasurementWorker(object A_0)
        {
            return ((Daltalix.Measurement.Plugins.CableLoss.pStartMeasurement)A_0).MeasurementWorker;
        }

        internal static int GetControlHeight(object A_0)
        {
            return ((System.Windows.Forms.Control)A_0).Height;
        }

        internal static int GetSplitLeftDistance(object A_0)
        {
            return ((Daltalix.Plugins.GenericSettings)A_0).SplitLeftSplitterDistance;
        }

        internal static void SetSplitterDistance(object A_0, int A_1)
        {
            ((System.Windows.Forms.SplitContainer)A_0).SplitterDistance = A_1;
        }

        internal static int GetControlWidth(object A_0)
        {
            return ((System.Windows.Forms.Control)A_0).Width;
        }

        internal static int GetSplitMainDistance(object A_0)
        {
            return ((Daltalix.Plugins.GenericSettings)A_0).SplitMainSplitterDistance;
        }

        internal static object GetSplitterPanel(object A_0)
        {
            return ((Daltalix.Measurement.Gui.pChartBase)A_0).SpliterPanel;
        }

        internal static int GetSplitChartDistance(object A_0)
        {
            return ((Daltalix.Plugins.GenericSettings)A_0).SplitChartSplitterDistance;
        }

        internal static bool GetSplitLeftCollapsed(object A_0)
        {
            return ((Daltalix.Plugins.GenericSettings)A_0).SplitLeftCollapsed;
        }

        internal static void SetPanel2Collapsed(object A_0, bool A_1)
        {
            ((System.Windows.Forms.SplitContainer)A_0).Panel2Collapsed = A_1;
        }

        internal static bool GetSplitMainCollapsed(object A_0)
        {
            return ((Daltalix.Plugins.GenericSettings)A_0).SplitMainCollapsed;
        }

        internal static bool GetSplitChartCollapsed(object A_0)
        {
            return ((Daltalix.Plugins.GenericSettings)A_0).SplitChartCollapsed;
        }

        internal static int GetSplitterDistance(object A_0)
        {
            return ((System.Windows.Forms.SplitContainer)A_0).SplitterDistance;
        }

        internal static void SetSplitLeftDistance(object A_0, int A_1)
        {
            ((Daltalix.Plugins.GenericSettings)A_0).SplitLeftSplitterDistance = A_1;
        }

        internal static void SetSplitMainDistance(object A_0, int A_1)
        {
            ((Daltalix.Plugins.GenericSettings)A_0).SplitMainSplitterDistance = A_1;
        }

        internal static void SetSplitChartDistance(object A_0, int A_1)
        {
            ((Daltalix.Plugins.GenericSettings)A_0).SplitChartSplitterDistance = A_1;
        }

        internal static bool GetPanel2Collapsed(object A_0)
        {
            return ((System.Windows.Forms.SplitContainer)A_0).Panel2Collapsed;
        }

        internal static void SetSplitLeftCollapsed(object A_0, bool A_1)
        {
            ((Daltalix.Plugins.GenericSettings)A_0).SplitLeftCollapsed = A_1;
        }

        internal static void SetSplitMainCollapsed(object A_0, bool A_1)
        {
            ((Daltalix.Plugins.GenericSettings)A_0).SplitMainCollapsed = A_1;
        }

        internal static void SetSplitChartCollapsed(object A_0, bool A_1)
        {
            ((Daltalix.Plugins.GenericSettings)A_0).SplitChartCollapsed = A_1;
        }

        internal static bool CheckMeasurementSettings(object A_0)
        {
            return ((MeasurementSettings)A_0).CheckSettings();
        }

        internal static void CreateExcelReport(object A_0, object A_1)
        {
            ((Daltalix.Measurement.Report.ReportExcel)A_0).Create((Daltalix.Plugins.GenericSettings)A_1);
        }

        internal static object ProposeReportName(object A_0)
        {
            return ((Daltalix.Plugins.PluginBase)A_0).ProposeReportFileName();
        }

        internal static object SaveAndCloseReport(object A_0, object A_1)
        {
            return ((Daltalix.Measurement.Report.ReportExcel)A_0).SaveAndClose((string)A_1);
        }

        internal static object GetDriverType(object A_0)
        {
            return ((Daltalix.Measurement.Settings.DriverSelectedEventArgs)A_0).DriverType;
        }

        internal static bool StringEquals(object A_0, object A_1)
        {
            return (string)A_0 == (string)A_1;
        }

        internal static void SetDriver2(object A_0, object A_1, object A_2, object A_3, object A_4)
        {
            ((Daltalix.Measurement.Gui.pHWSettings)A_0).SetDriver((string)A_1, (string)A_2, (string)A_3, (string)A_4);
        }

        internal static void SetControlEnabled(object A_0, bool A_1)
        {
            ((System.Windows.Forms.Control)A_0).Enabled = A_1;
        }

        internal static object GetXmlNodeName(object A_0)
        {
            return ((System.Xml.XmlNode)A_0).Name;
        }

        internal static bool NameEquals(object A_0, object A_1)
        {
            return ((string)A_0).Equals((string)A_1);
        }

        internal static bool SaveAsPlugin(object A_0, bool A_1)
        {
            return ((Daltalix.Plugins.PluginBase)A_0).SaveAs(A_1);
        }

        internal static void DetectDevices2(object A_0)
        {
            ((Daltalix.Measurement.Gui.BasicMeasurementGUILayout)A_0).DetectDevices();
        }

        internal static void ShowMeasurementInfo2(object A_0, object A_1)
        {
            ((Daltalix.Measurement.Gui.BasicMeasurementGUILayout)A_0).ShowMeasurementInfo((Daltalix.Plugins.GenericSettings)A_1);
        }

        internal static object GetNotSupportedResponse()
        {
            return Daltalix.Plugins.Actions.NotSupportedResponse();
        }

        internal static object GetSupportedResponse()
        {
            return Daltalix.Plugins.Actions.SupportedResponse();
        }

        internal static void SetControlText(object A_0, object A_1)
        {
            ((System.Windows.Forms.Control)A_0).Text = (string)A_1;
        }

        internal static System.Drawing.Color GetTableHeaderColor()
        {
            return Daltalix.Common.GUIColors.TableHeaderColor;
        }

        internal static void SetControlBackColor(object A_0, System.Drawing.Color A_1)
        {
            ((System.Windows.Forms.Control)A_0).BackColor = A_1;
        }

        internal static void UpdateChartUI(object A_0)
        {
            ((Daltalix.Measurement.Gui.pChartBase)A_0).UpdateUI();
        }

        internal static void UpdateStartMeasurementUI(object A_0)
        {
            ((Daltalix.Measurement.Gui.pStartMeasurement)A_0).UpdateUI();
        }

        internal static void UpdateMeasurementSettingsUI(object A_0)
        {
            ((Daltalix.Measurement.Gui.pMeasurementSettings)A_0).UpdateUI();
        }

        internal static void UpdateHardwareSettingsUI(object A_0)
        {
            ((Daltalix.Measurement.Gui.pHWSettings)A_0).UpdateUI();
        }

        internal static object GetRecentSaveFile(object A_0)
        {
            return ((Daltalix.Plugins.PluginBase)A_0).getRecentSaveFile();
        }

        internal static object CreateDefaultDataSet2(object A_0)
        {
            return ((Daltalix.Measurement.Plugins.CableLoss.PluginSettings)A_0).CreateDefaultDataSet();
        }

        internal static void SetRecentSaveFile(object A_0, object A_1)
        {
            ((Daltalix.Plugins.PluginBase)A_0).setRecentSaveFile((string)A_1);
        }

        internal static object GetMeasurementGridStatus(object A_0)
        {
            return ((Daltalix.Measurement.Plugins.CableLoss.PluginSettings)A_0).MeasurementGridStatus;
        }

        internal static void SetMeasurementGridStatus(object A_0, object A_1)
        {
            ((Daltalix.Measurement.Plugins.CableLoss.PluginSettings)A_0).MeasurementGridStatus = (Daltalix.Measurement.Gui.StandardMeasurementGridStatus)A_1;
        }

        internal static bool IsLocked(object A_0)
        {
            return ((MeasurementSettings)A_0).Locked;
        }

        internal static void LockFields2(object A_0, bool value)
        {
            ((MeasurementSettings)A_0).LockFields(value);
        }

        internal static object GetPluginName(object A_0)
        {
            return ((Daltalix.Plugins.PluginBase)A_0).getName();
        }

        internal static System.Type GetTypeFromHandle(System.RuntimeTypeHandle A_0)
        {
            return System.Type.GetTypeFromHandle(A_0);
        }

        internal static void SaveSettingsToXml(object A_0, object A_1, System.Type A_2)
        {
            Daltalix.Plugins.Utils.SaveToXml((string)A_0, A_1, A_2);
        }

        internal static object LoadSettingsFromXml(object A_0, System.Type A_1)
        {
            return Daltalix.Plugins.Utils.LoadFromXml((string)A_0, A_1);
        }

        internal static void UpgradeMeasurementDescription2(object A_0)
        {
            ((Daltalix.Measurement.Gui.BasicMeasurementGUILayout)A_0).UpgradeMeasurementDescription();
        }

        internal static void SetIsModified(object A_0, bool A_1)
        {
            ((Daltalix.Plugins.PluginBase)A_0).isModified = A_1;
        }

        internal static void SetFileDialogFilter(object A_0, object A_1)
        {
            ((System.Windows.Forms.FileDialog)A_0).Filter = (string)A_1;
        }

        internal static System.Windows.Forms.DialogResult ShowFileDialog(object A_0)
        {
            return ((System.Windows.Forms.CommonDialog)A_0).ShowDialog();
        }

        internal static object GetFileName(object A_0)
        {
            return ((System.Windows.Forms.FileDialog)A_0).FileName;
        }

        internal static object ImportMeasurementDataSet2(object A_0, object A_1, object A_2)
        {
            return ((Daltalix.Measurement.Settings.MeasurementImporter)A_0).ImportMeasurementDataSet((string)A_1, (Daltalix.Common.XDataSet)A_2);
        }

        internal static object GetFrequencyRangeFromDataset2(object A_0, object A_1)
        {
            return ((Daltalix.Measurement.Settings.MeasurementImporter)A_0).GetFrequencyRangeFromDataset((Daltalix.Common.XDataSet)A_1);
        }

        internal static double GetValuesPairA(object A_0)
        {
            return ((Daltalix.Measurement.Settings.ValuesPair)A_0).A;
        }

        internal static object GetValuesPairUnitA(object A_0)
        {
            return ((Daltalix.Measurement.Settings.ValuesPair)A_0).UnitA;
        }

        internal static object ConcatObjects(object A_0, object A_1)
        {
            return string.Concat(A_0, A_1);
        }

        internal static void SetStartFrequency(object A_0, object A_1)
        {
            ((Daltalix.Measurement.Settings.FrequencyRangeWrapper)A_0).SetStartFreq((string)A_1);
        }

        internal static double GetValuesPairB(object A_0)
        {
            return ((Daltalix.Measurement.Settings.ValuesPair)A_0).B;
        }

        internal static object GetValuesPairUnitB(object A_0)
        {
            return ((Daltalix.Measurement.Settings.ValuesPair)A_0).UnitB;
        }

        internal static void SetStopFrequency(object A_0, object A_1)
        {
            ((Daltalix.Measurement.Settings.FrequencyRangeWrapper)A_0).SetStopFreq((string)A_1);
        }

        internal static void SetFrequencyStep(object A_0, object A_1)
        {
            ((MeasurementSettings)A_0).FrequencyStep = (Daltalix.Measurement.Settings.Params)A_1;
        }

        internal static object GetSplitPanel2(object A_0)
        {
            return ((System.Windows.Forms.SplitContainer)A_0).Panel2;
        }

        internal static object GetControls(object A_0)
        {
            return ((System.Windows.Forms.Control)A_0).Controls;
        }

        internal static void AddControl(object A_0, object A_1)
        {
            ((System.Windows.Forms.Control.ControlCollection)A_0).Add((System.Windows.Forms.Control)A_1);
        }

        internal static object GetSplitPanel1(object A_0)
        {
            return ((System.Windows.Forms.SplitContainer)A_0).Panel1;
        }

        internal static void SetAnchor(object A_0, System.Windows.Forms.AnchorStyles A_1)
        {
            ((System.Windows.Forms.Control)A_0).Anchor = A_1;
        }

        internal static void SetLocation(object A_0, System.Drawing.Point A_1)
        {
            ((System.Windows.Forms.Control)A_0).Location = A_1;
        }

        internal static void SetMargin(object A_0, System.Windows.Forms.Padding A_1)
        {
            ((System.Windows.Forms.Control)A_0).Margin = A_1;
        }

        internal static void SetControlName(object A_0, object A_1)
        {
            ((System.Windows.Forms.Control)A_0).Name = (string)A_1;
        }

        internal static void SetSize(object A_0, System.Drawing.Size A_1)
        {
            ((System.Windows.Forms.Control)A_0).Size = A_1;
        }

        internal static void SetTabIndex(object A_0, int A_1)
        {
            ((System.Windows.Forms.Control)A_0).TabIndex = A_1;
        }

        internal static void SetAutoSizeMode(object A_0, System.Windows.Forms.AutoSizeMode A_1)
        {
            ((System.Windows.Forms.UserControl)A_0).AutoSizeMode = A_1;
        }

        internal static System.Drawing.Color GetForeColor()
        {
            return System.Drawing.SystemColors.WindowText;
        }

        internal static void SetForeColor(object A_0, System.Drawing.Color A_1)
        {
            ((System.Windows.Forms.Control)A_0).ForeColor = A_1;
        }

        internal static void SetMinimumSize(object A_0, System.Drawing.Size A_1)
        {
            ((System.Windows.Forms.Control)A_0).MinimumSize = A_1;
        }

        internal static void BringControlToFront(object A_0)
        {
            ((System.Windows.Forms.Control)A_0).BringToFront();
        }

        internal static void SetFormName(object A_0, object A_1)
        {
            ((System.Windows.Forms.Control)A_0).Name = (string)A_1;
        }
    }
}
