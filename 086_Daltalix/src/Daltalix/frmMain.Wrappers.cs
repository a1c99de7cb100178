using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using System.Xml;

using CopyProtectorLib;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Plugins;
using SingleInstancing;
using Messages = Daltalix.Common.Messages;

namespace Daltalix
{
    // The helper layer the other pieces of frmMain call: each wrapper maps onto the existing member it is named for
    // (the surviving half of this layer is in frmMain.MenuUpdates.cs).
    public partial class frmMain : Form, IBaseApplication, ISingleInstanceEnforcer
    {
        // the Print item of an older menu; this menu has none, and LoadApplication hides it
        private MenuItem miPrint = new MenuItem();

        // the designer part of this form is BuildMainMenu, which the constructor calls after the resources are loaded
        private void InitializeComponent()
        {
        }

        // the tab control is docked to fill the window, so a resize needs no work of its own
        private void OnFormResize(object sender, EventArgs e)
        {
        }

        // last step of closing, after the session has been saved: a splash still open (closing while loading)
        // would keep its thread and so the process alive
        private void ExitApplication()
        {
            CloseSplashScreen();
            Log.Info("Daltalix closed, session saved");
        }

        #region resources, messages, log
        /// <summary>
        /// Every wrapper below casts its object arguments to the type of the member it calls, so an
        /// argument of another type throws InvalidCastException before that member runs. Here a key
        /// with no entry gives null, and a null key throws.
        /// </summary>
        internal static object GetResourceString(object resourceManager, object key)
        {
            return ((ResourceManager)resourceManager).GetString((string)key);
        }

        internal static void ShowErrorMessage(object message)
        {
            Messages.Error((string)message);
        }

        internal static void ShowInfoMessage(object message)
        {
            Messages.Info((string)message);
        }

        /// <summary>
        /// Unlike ShowErrorMessage, this returns the button the user pressed. SaveSession treats No
        /// as a failed save.
        /// </summary>
        internal static DialogResult ShowErrorWithButtons(object message, MessageBoxButtons buttons)
        {
            return Messages.Error((string)message, buttons);
        }

        internal static DialogResult ShowInfoWithButtons(object message, MessageBoxButtons buttons)
        {
            return Messages.Info((string)message, buttons);
        }

        internal static DialogResult ShowMessageBox(object text, object caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show((string)text, (string)caption, buttons, icon);
        }

        /// <summary>
        /// Modal: returns only once the user closes the box.
        /// </summary>
        internal static void ShowMessageWithLink(object title, object text, object linkText, object url)
        {
            new MessageBoxWithLink((string)title, (string)text, (string)linkText, (string)url).ShowDialog();
        }

        /// <summary>
        /// Writes to the logger passed in, where the two wrappers below always go through Log.
        /// </summary>
        internal static void LogError(object log, object message)
        {
            ((log4net.ILog)log).Error(message);
        }

        internal static void LogErrorWithException(object message, object exception)
        {
            Log.Error((string)message, (Exception)exception);
        }

        internal static void LogErrorMessage(object message)
        {
            Log.Error((string)message);
        }
        #endregion

        #region splash
        internal static void StartSplashScreen()
        {
            SplashLoad.StartSplash();
        }

        internal static void SetSplashCaption(object caption)
        {
            SplashLoad.SetCaption((string)caption);
        }

        internal static void CloseSplashScreen()
        {
            SplashLoad.CloseSplash();
        }

        internal static void ShowSplashInfoDialog(object text)
        {
            SplashLoad.showInfoDialog((string)text);
        }
        #endregion

        #region forms, menus, keys
        internal static void CloseForm(object form)
        {
            ((Form)form).Close();
        }

        /// <summary>
        /// Modal and owned: blocks until the form closes. ShowOwned below returns at once and
        /// leaves the form open.
        /// </summary>
        internal static DialogResult ShowDialogOwned(object form, object owner)
        {
            return ((Form)form).ShowDialog((IWin32Window)owner);
        }

        internal static void ShowOwned(object form, object owner)
        {
            ((Form)form).Show((IWin32Window)owner);
        }

        internal static DialogResult ShowDialogForm(object form)
        {
            return ((Form)form).ShowDialog();
        }

        internal static void SetMenuItemEnabled(object menuItem, bool enabled)
        {
            ((MenuItem)menuItem).Enabled = enabled;
        }

        /// <summary>
        /// The modifier checks read the state captured in the event, not the live keyboard.
        /// </summary>
        internal static bool IsControlKeyDown(object args)
        {
            return ((KeyEventArgs)args).Control;
        }

        internal static bool IsShiftKeyDown(object args)
        {
            return ((KeyEventArgs)args).Shift;
        }

        /// <summary>
        /// KeyCode has the modifier bits stripped and GetModifiers returns only those bits, so
        /// Ctrl+S gives S here and Control below.
        /// </summary>
        internal static Keys GetKeyCode(object args)
        {
            return ((KeyEventArgs)args).KeyCode;
        }

        internal static Keys GetModifiers(object args)
        {
            return ((KeyEventArgs)args).Modifiers;
        }

        internal static void HandlePluginKeyDown(object plugin, object sender, object args)
        {
            ((PluginBase)plugin).KeyDownHandler(sender, (KeyEventArgs)args);
        }

        internal static object GetTabPagePlugin(object tabPage)
        {
            return ((TabPagePlugin)tabPage).Plugin;
        }
        #endregion

        #region measurements
        /// <summary>
        /// Only a List&lt;IMeasurement&gt; is accepted. Any other collection of measurements
        /// throws.
        /// </summary>
        internal static int GetMeasurementCount(object measurements)
        {
            return ((List<IMeasurement>)measurements).Count;
        }

        internal static object RequestMeasurementAction(object measurement, object action, bool probe)
        {
            return ((IMeasurement)measurement).requestAction((XmlElement)action, probe);
        }

        internal static void RegisterApplication(object measurement, object application)
        {
            ((IMeasurement)measurement).register((IBaseApplication)application);
        }

        internal static void UpdateMeasurementUI(object measurement)
        {
            ((IMeasurement)measurement).updateUI();
        }

        internal static void ConfigureMeasurement(object measurement, bool force)
        {
            ((IMeasurement)measurement).Configure(force);
        }

        internal static void LoadMeasurementFromXml(object measurement, object file)
        {
            ((IMeasurement)measurement).LoadFromXml((string)file);
        }

        internal static void SetMeasurementDataFiles(object measurement, object files)
        {
            ((IMeasurement)measurement).SetAdditionalDataFiles((string[])files);
        }

        internal static void ImportMeasurementFromFile(object measurement, object file)
        {
            ((IMeasurement)measurement).ImportFromFile((string)file);
        }

        internal static string GetMeasurementRecentSaveFile(object measurement)
        {
            return ((IMeasurement)measurement).getRecentSaveFile();
        }

        internal static void SetMeasurementRecentSaveFile(object measurement, object file)
        {
            ((IMeasurement)measurement).setRecentSaveFile((string)file);
        }

        internal static string GetMeasurementCustomName(object measurement)
        {
            return ((IMeasurement)measurement).getCustomName();
        }

        internal static void SetMeasurementCustomName(object measurement, object name)
        {
            ((IMeasurement)measurement).setCustomName((string)name);
        }

        internal static object GetMeasurementLicence(object measurement)
        {
            return ((IMeasurement)measurement).getLicence();
        }

        /// <summary>
        /// False means the plug-in was not saved. SaveSession then stops and restores the previous
        /// session files.
        /// </summary>
        internal static bool SaveIfModified(object plugin)
        {
            return ((PluginBase)plugin).SaveMeasurementIfModified();
        }

        internal static string GetRecentSaveFileName(object plugin)
        {
            return ((PluginBase)plugin).getRecentSaveFile();
        }

        internal static bool SavePluginToFile(object plugin, object file)
        {
            return ((PluginBase)plugin).SaveToFile((string)file);
        }

        internal static bool SavePluginAs(object plugin)
        {
            return ((PluginBase)plugin).SaveAs();
        }

        internal static object FetchGenericSettings(object plugin)
        {
            return ((PluginBase)plugin).GetGenericSettings();
        }

        /// <summary>
        /// LoadSession compares this exactly with File.GetLastWriteTimeUtc of the measurement's
        /// saved file.
        /// </summary>
        internal static DateTime GetSessionDate(object settings)
        {
            return ((GenericSettings)settings).SessionDate;
        }

        internal static object GetLastFileFormatVersion(object settings)
        {
            return ((GenericSettings)settings).LastDaltalixFileFormatChangeVersion;
        }

        internal static bool IsConfigured(object settings)
        {
            return ((GenericSettings)settings).Configured;
        }

        internal static void SetSettingsLocked(object settings, bool locked)
        {
            ((GenericSettings)settings).SetSettingsLock(locked);
        }

        // dotted versions ("1.5.1"): > 0 when the first is newer
        internal static int CompareVersions(object first, object second)
        {
            // Both build numbers are fixed at "0", so only the dotted part decides, e.g. "1.5.1"
            // against "1.5.0" gives > 0.
            return new ApplicationVersion((string)first, "0").compareTo(new ApplicationVersion((string)second, "0"));
        }
        #endregion

        #region actions
        internal static object GetDetectedDevices()
        {
            return Actions.DetectDevices();
        }

        internal static object GetReportAction()
        {
            return Actions.Report();
        }

        internal static object GetSaveActiveTracesAction()
        {
            return Actions.SaveAsActiveTracesOnly();
        }

        internal static object GetExportHeightScanAction()
        {
            return Actions.ExportHeightScanData();
        }

        internal static object GetShowMeasurementInfoAction()
        {
            return Actions.ShowMeasurementInfo();
        }

        internal static object GetRecalculateResultsAction()
        {
            return Actions.RecalculateResults();
        }

        internal static object GetUnlockSettings()
        {
            return Actions.UnlockSettings();
        }

        internal static object ImportMeasurementAction()
        {
            return Actions.ImportMeasurement();
        }

        internal static object GetSupportedResponse()
        {
            return Actions.SupportedResponse();
        }

        internal static object GetXmlNodeName(object node)
        {
            return ((XmlNode)node).Name;
        }

        /// <summary>
        /// Ordinal comparison through the string operator: two nulls are equal, null against "" is
        /// not, and case counts.
        /// </summary>
        internal static bool AreStringsEqual(object first, object second)
        {
            return (string)first == (string)second;
        }
        #endregion

        #region plug-ins, drivers, licences
        internal static object GetPluginDllPath(object description)
        {
            return ((PluginDescription)description).Dllpath;
        }

        internal static object CreateMeasurementFromFile(object pool, object dllFile, object application)
        {
            return ((PluginsPool)pool).CreateMeasurementInstanceFromFile((string)dllFile, (IBaseApplication)application);
        }

        internal static object LoadPluginsFromFile(object file)
        {
            return PluginsPool.LoadFromFile((string)file);
        }

        internal static void SavePluginsToFile(object pool, object file)
        {
            ((PluginsPool)pool).SaveToFile((string)file);
        }

        internal static void AddPluginsProgressHandler(object handler)
        {
            // ProgressEvent is static: each call adds one more subscriber that stays until
            // removed, so a handler added twice runs twice per report.
            PluginsPool.ProgressEvent += (ProgressEvent)handler;
        }

        internal static object LoadDeviceDriversFromFile(object file)
        {
            return DeviceDriverPool.LoadFromFile((string)file);
        }

        internal static void SaveDeviceDriversToFile(object pool, object file)
        {
            ((DeviceDriverPool)pool).SaveToFile((string)file);
        }

        internal static void AddDeviceDriverProgressHandler(object handler)
        {
            // As for plug-ins, this is a static event, and every call adds another subscription.
            DeviceDriverPool.ProgressEvent += (ProgressEvent)handler;
        }

        internal static void SetPluginLicence(object description, object licence)
        {
            ((PluginDescription)description).Licence = (Licence)licence;
        }

        internal static bool GetPluginLicenceValid(object description)
        {
            return ((PluginDescription)description).IsLicenceValid;
        }

        internal static object GetLicence(object description)
        {
            return ((PluginDescription)description).Licence;
        }

        internal static object GetLicenceSerialNumber(object licence)
        {
            return ((Licence)licence).SerialNumber;
        }

        internal static object EncodeSendData(object values)
        {
            return DataEncoding.EncodeDataForSending((string[])values);
        }

        // NI-VISA of at least this version, as the registry records it
        internal static bool IsVisaVersionInstalled(int major, int minor)
        {
            Version version;
            // A missing registry value becomes the empty string, which fails to parse, so the
            // answer is false. A value with a single number ("5") also fails to parse. With major
            // 5 and minor 4, "5.4" and "5.4.1" pass and "5.3.9" does not.
            return Version.TryParse(SystemRegistry.GetVISAVersion() ?? string.Empty, out version) && version >= new Version(major, minor);
        }
        #endregion

        #region application properties, files
        internal static object LoadSerialized(object file)
        {
            return Serialize.Load((string)file);
        }

        internal static void SaveSerialized(object data, object file)
        {
            Serialize.Save(data, (string)file);
        }

        internal static int GetPropertiesWidth(object properties)
        {
            return ((BaseApplicationProperties)properties).Width;
        }

        internal static int GetPropertiesHeight(object properties)
        {
            return ((BaseApplicationProperties)properties).Height;
        }

        internal static object GetPropertiesCulture(object properties)
        {
            return ((BaseApplicationProperties)properties).Culture;
        }

        internal static void SetPropertiesWidth(object properties, int width)
        {
            ((BaseApplicationProperties)properties).Width = width;
        }

        internal static void SetPropertiesHeight(object properties, int height)
        {
            ((BaseApplicationProperties)properties).Height = height;
        }

        internal static void SetPropertiesCulture(object properties, object culture)
        {
            ((BaseApplicationProperties)properties).Culture = (string)culture;
        }

        internal static void SetPropertiesAppVersion(object properties, object version)
        {
            ((BaseApplicationProperties)properties).AppVersion = (ApplicationVersion)version;
        }

        internal static object FetchRecentlyOpenedFiles(object properties)
        {
            return ((BaseApplicationProperties)properties).GetRecentlyOpenedFilesList();
        }

        internal static void AddRecentlyOpenedFile(object properties, object file)
        {
            ((BaseApplicationProperties)properties).AddToRecentlyOpenedFilesList((string)file);
        }

        internal static object GetDirectoryNames(object directory)
        {
            // Returned entries start with the directory as it was passed in.
            return Directory.GetDirectories((string)directory);
        }

        internal static object GetDirectoryFiles(object directory, object pattern)
        {
            // Returned entries start with the directory as passed in. With a three-letter
            // extension such as "*.cmf", the match also takes longer extensions that begin with
            // it.
            return Directory.GetFiles((string)directory, (string)pattern);
        }

        internal static void CallCreateErrorReport(object errorReporting)
        {
            ((ErrorReporting)errorReporting).CreateErrorReport();
        }
        #endregion

        #region second instance
        internal static object GetMessage(object args)
        {
            return ((MessageEventArgs)args).Message;
        }

        internal static bool IsEmptyString(object text)
        {
            // True for both null and "". Whitespace counts as text.
            return string.IsNullOrEmpty((string)text);
        }

        internal static bool EndsWithText(object text, object end)
        {
            // Culture-sensitive, as String.EndsWith(string) is. Null text throws
            // NullReferenceException and a null end throws ArgumentNullException.
            return ((string)text).EndsWith((string)end);
        }

        internal static void CallOnMessageReceived(object enforcer, object args)
        {
            ((ISingleInstanceEnforcer)enforcer).OnMessageReceived((MessageEventArgs)args);
        }

        internal static void CallOnNewInstanceCreated(object enforcer, object args)
        {
            ((ISingleInstanceEnforcer)enforcer).OnNewInstanceCreated((EventArgs)args);
        }
        #endregion
    }
}
