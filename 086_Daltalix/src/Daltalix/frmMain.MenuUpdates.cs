/*
 * Keeps the main form's menu items enabled or disabled to match the current measurements, sends
 * keyboard shortcuts to form commands or to the active plugin, resets session files, and takes
 * messages from a second instance; it ends with small static helpers that cast `object` arguments
 * to concrete types and call framework APIs. Each menu handler disables its items first and then
 * turns them back on from the active measurement or from the size of `measurementList`. Some items
 * need a capability check: the active measurement is sent an action, and the item is enabled only
 * when the XML element it returns has the same node name as `GetSupportedResponse()`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Daltalix.Common;
using Daltalix.Plugins;
using System.Xml;
using SingleInstancing;

namespace Daltalix
{
    public partial class frmMain : Form, IBaseApplication, ISingleInstanceEnforcer
    {
        /// <summary>
        /// All three items start disabled, so if there is no active measurement they stay off; Save
        /// and Save As only need a measurement, while MainMenuItem11 also needs the capability
        /// reply.
        /// </summary>
        private void UpdateFileMenus(object sender, EventArgs e)
        {
            SetMenuItemEnabled(MainMenuItem11, false);
            SetMenuItemEnabled(MainMenuItem21, false);
            SetMenuItemEnabled(SaveAsMenuItem, false);
            IMeasurement measurement = GetActiveMeasurement();
            if (measurement == null)
            {
                return;
            }
            SetMenuItemEnabled(MainMenuItem21, true);
            SetMenuItemEnabled(SaveAsMenuItem, true);
            // A direct cast lets a null reply through as null, but any reply that is not an
            // `XmlElement` throws `InvalidCastException` here.
            XmlElement xmlElement = (XmlElement)RequestMeasurementAction(measurement, ImportMeasurementAction(), true);
            // Only the node names are compared, so any element named like the supported response
            // counts as a yes, whatever its content.
            if (xmlElement != null && AreStringsEqual(GetXmlNodeName(GetSupportedResponse()), GetXmlNodeName(xmlElement)))
            {
                SetMenuItemEnabled(MainMenuItem11, true);
            }
        }

        private void HandleShortcutKey(object sender, KeyEventArgs e)
        {
            // The log window opens even when no measurement is active, and there is no return, so
            // the same key press still goes on through the checks below.
            if (IsControlKeyDown(e) && IsShiftKeyDown(e) && GetKeyCode(e) == Keys.L)
            {
                ShowOwned(new frmLogFile(), this);
            }
            IMeasurement measurement = GetActiveMeasurement();
            // Every shortcut below needs an active measurement that is a `PluginBase`; otherwise
            // the key is ignored.
            if (measurement == null || !typeof(PluginBase).IsAssignableFrom(measurement.GetType()))
            {
                return;
            }
            // `GetModifiers` must equal `Keys.Control` exactly, so Ctrl+Shift+S or Ctrl+Alt+S does
            // not save.
            if (GetModifiers(e) == Keys.Control && GetKeyCode(e) == Keys.S)
            {
                OnSaveMeasurement(null, null);
                return;
            }
            // F12 has no modifier check, so F12 with any modifiers held also calls
            // `DisposePlugins`.
            if (GetKeyCode(e) == Keys.F12)
            {
                DisposePlugins(null, null);
                return;
            }
            if (GetModifiers(e) == Keys.Control && GetKeyCode(e) == Keys.O)
            {
                OnOpenMeasurementFileClick(null, null);
                return;
            }
            if (GetModifiers(e) == Keys.Control && GetKeyCode(e) == Keys.R)
            {
                OnRunMeasurementClick(null, null);
                return;
            }
            if (GetModifiers(e) == Keys.Control && GetKeyCode(e) == Keys.I)
            {
                OnSaveResultsClick(null, null);
                return;
            }
            // Keys not matched above go to the plugin, including Ctrl+Shift+L when the active
            // measurement is a plugin.
            HandlePluginKeyDown((PluginBase)measurement, sender, e);
        }

        /// <summary>
        /// The export items depend only on whether `measurementList` holds at least one
        /// measurement, not on which one is active.
        /// </summary>
        private void UpdateExportMenus(object sender, EventArgs e)
        {
            if (GetMeasurementCount(measurementList) != 0)
            {
                SetMenuItemEnabled(MainMenuItem16, true);
                SetMenuItemEnabled(MainMenuItem18, true);
            }
            else
            {
                SetMenuItemEnabled(MainMenuItem16, false);
                SetMenuItemEnabled(MainMenuItem18, false);
            }
        }

        private void UpdateClearMenu(object sender, EventArgs e)
        {
            if (GetMeasurementCount(measurementList) != 0)
            {
                SetMenuItemEnabled(MainMenuItem08, true);
            }
            else
            {
                SetMenuItemEnabled(MainMenuItem08, false);
            }
        }

        /// <summary>
        /// MainMenuItem34 follows the active measurement's reply to the height-scan export action,
        /// while MainMenuItem06 and MainMenuItem37 follow the measurement count alone, so they can
        /// be on with no measurement active.
        /// </summary>
        private void UpdateConnectionMenus(object sender, EventArgs e)
        {
            SetMenuItemEnabled(MainMenuItem06, false);
            SetMenuItemEnabled(MainMenuItem37, false);
            SetMenuItemEnabled(MainMenuItem34, false);
            IMeasurement measurement = GetActiveMeasurement();
            if (measurement != null)
            {
                XmlElement xmlElement = (XmlElement)RequestMeasurementAction(measurement, GetExportHeightScanAction(), true);
                if (xmlElement != null && AreStringsEqual(GetXmlNodeName(GetSupportedResponse()), GetXmlNodeName(xmlElement)))
                {
                    SetMenuItemEnabled(MainMenuItem34, true);
                }
            }
            if (GetMeasurementCount(measurementList) != 0)
            {
                SetMenuItemEnabled(MainMenuItem06, true);
                SetMenuItemEnabled(MainMenuItem37, true);
            }
        }

        private void ResetApplicationSettings(object sender, EventArgs e)
        {
            // Any answer other than Yes, including closing the box, leaves all files untouched.
            if (ShowInfoWithButtons(GetResourceString(resourceManager, "ResetApplicationSettingsConfirmation"), MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }
            List<string> list = new List<string>();
            // These paths are built by plain concatenation rather than `Path.Combine`, so each one
            // is exactly `SESSION_DIR` followed by the name with no separator added.
            list.Add((string)JoinStrings(Paths.SESSION_DIR, "plugins"));
            list.Add((string)JoinStrings(Paths.SESSION_DIR, "drivers"));
            list.Add((string)JoinStrings(Paths.SESSION_DIR, "appprops.dat"));
            // Each subdirectory of the device settings directory is searched for `*.des` files,
            // and every match is queued for deletion.
            string[] array = (string[])GetDirectoryNames(Paths.DEVICESETTINGS_SESSION_DIR);
            for (int i = 0; i < array.Length; i++)
            {
                string[] array2 = (string[])GetDirectoryFiles(array[i], "*.des");
                for (int j = 0; j < array2.Length; j++)
                {
                    string item = array2[j];
                    list.Add(item);
                }
            }
            // `array` is reused here for the `*.tpl` files found in the session directory.
            array = (string[])GetDirectoryFiles(Paths.SESSION_DIR, "*.tpl");
            for (int i = 0; i < array.Length; i++)
            {
                string item = array[i];
                list.Add(item);
            }
            foreach (string current in list)
            {
                // `File.Exists` is false for missing paths and for directories, so a "plugins" or
                // "drivers" entry that is a folder is skipped rather than deleted.
                if (FileExists(current))
                {
                    DeleteFile(current);
                }
            }
        }

        private void ShowKeyboardShortcuts(object sender, EventArgs e)
        {
            ShowDialogForm(new frmKeyboardShortcuts());
        }

        private void HandleNewInstanceMessage(SingleInstancing.MessageEventArgs e)
        {
            // `as string` turns any payload that is not a string into null instead of throwing.
            string message = GetMessage(e) as string;
            if (IsEmptyString(message))
            {
                ShowMessageBox("A non-textual message has been received.", "Message From New Instance", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // Only messages ending in "cmf" are loaded as measurements; other text is ignored with
            // no feedback.
            if (EndsWithText(message, "cmf"))
            {
                LoadMeasurement(message);
            }
        }

        internal static object GetThisAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }

        internal static object GetAssemblyLocation(object assembly)
        {
            return ((Assembly)assembly).Location;
        }

        internal static object GetDirectoryOf(object path)
        {
            return Path.GetDirectoryName((string)path);
        }

        /// <summary>
        /// Unlike `CombinePath`, this adds no directory separator between the two parts.
        /// </summary>
        internal static object JoinStrings(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        /// <summary>
        /// `Path.Combine` inserts a separator where needed, and returns the second part alone if
        /// that part is rooted.
        /// </summary>
        internal static object CombinePath(object first, object second)
        {
            return Path.Combine((string)first, (string)second);
        }

        internal static object GetSpecialFolderPath(Environment.SpecialFolder folder)
        {
            return Environment.GetFolderPath(folder);
        }

        /// <summary>
        /// `string.Concat` treats null parts as empty, but a non-string argument makes the cast
        /// throw.
        /// </summary>
        internal static object ConcatFour(object first, object second, object third, object fourth)
        {
            return string.Concat((string)first, (string)second, (string)third, (string)fourth);
        }

        internal static object ConcatThree(object first, object second, object third)
        {
            return string.Concat((string)first, (string)second, (string)third);
        }

        internal static void EnsureDirectory(object path)
        {
            FileOperations.CreateDirectory((string)path);
        }

        internal static void CreateSessionDirectories()
        {
            CreateSessionDirDirectoryStructure();
        }

        internal static void ApplyVisualStyles()
        {
            Application.EnableVisualStyles();
        }

        internal static object LoadLanguageResource()
        {
            return Loader.getLanguageResource();
        }

        internal static object LoadLanguageList()
        {
            return Loader.getLanguageList();
        }

        internal static void SetControlText(object control, object text)
        {
            ((Control)control).Text = (string)text;
        }

        /// <summary>
        /// The `!=` operator on strings compares ordinal values and handles nulls, so two nulls
        /// count as equal.
        /// </summary>
        internal static bool IsDifferent(object first, object second)
        {
            return (string)first != (string)second;
        }

        internal static object GetControlText(object control)
        {
            return ((Control)control).Text;
        }

        /// <summary>
        /// Only one format argument is passed, so a format string that uses `{1}` or higher throws
        /// `FormatException`.
        /// </summary>
        internal static object FormatString(object format, object arg)
        {
            return string.Format((string)format, arg);
        }

        /// <summary>
        /// The handler must already be a `NewInstanceMessageEventHandler`; any other delegate type
        /// fails the cast.
        /// </summary>
        internal static void SubscribeNewInstanceMessage(object handler)
        {
            SingleInstance.SingleInstanceApplication.NewInstanceMessage += (SingleInstance.NewInstanceMessageEventHandler)handler;
        }

        /// <summary>
        /// `Control.Invoke` runs the delegate on the control's UI thread and blocks the caller
        /// until it returns.
        /// </summary>
        internal static object InvokeOnControl(object control, object method)
        {
            return ((Control)control).Invoke((Delegate)method);
        }

        internal static void ActivateForm(object form)
        {
            ((Form)form).Activate();
        }

        /// <summary>
        /// True when the caller is not on the thread that created the control's handle, which is
        /// when the `Invoke` helpers are needed.
        /// </summary>
        internal static bool IsInvokeRequired(object control)
        {
            return ((Control)control).InvokeRequired;
        }

        /// <summary>
        /// `args` must be an `object[]` whose elements match the delegate's parameters.
        /// </summary>
        internal static object InvokeWithArgs(object control, object method, object args)
        {
            return ((Control)control).Invoke((Delegate)method, (object[])args);
        }

        internal static void InvokeMessageHandler(object handler, object args)
        {
            ((InstanceInvoker)handler).Invoke((SingleInstancing.MessageEventArgs)args);
        }

        internal static void SetWindowState(object form, FormWindowState state)
        {
            ((Form)form).WindowState = state;
        }

        internal static void DisposeObject(object disposable)
        {
            ((IDisposable)disposable).Dispose();
        }

        /// <summary>
        /// `File.Exists` returns false rather than throwing for null, empty or invalid paths.
        /// </summary>
        internal static bool FileExists(object path)
        {
            return File.Exists((string)path);
        }

        internal static void DeleteFile(object path)
        {
            // `File.Delete` does not throw if the file is already missing, but it does throw if
            // the file is locked or read-only.
            File.Delete((string)path);
        }

        internal static ProgressComponent GetProgressComponent(object args)
        {
            return ((ProgressEventArgs)args).ProgressComponent;
        }

        internal static int GetProgressValue(object args)
        {
            return ((ProgressEventArgs)args).Progress;
        }

        /// <summary>
        /// Passes the progress value straight to the splash screen, so any range checking is left
        /// to `SplashLoad`.
        /// </summary>
        internal static void SetSplashProgress(int value)
        {
            SplashLoad.SetProgress(value);
        }

        internal static bool HasKey(object table, object key)
        {
            return ((Hashtable)table).ContainsKey(key);
        }

        internal static object GetCurrentThread()
        {
            return Thread.CurrentThread;
        }

        /// <summary>
        /// The `Hashtable` indexer returns null for a missing key, so a missing key and a null
        /// value look the same; `HasKey` tells them apart.
        /// </summary>
        internal static object GetItem(object table, object key)
        {
            return ((Hashtable)table)[key];
        }

        /// <summary>
        /// `CurrentUICulture` controls which localized resources the given thread loads from then
        /// on.
        /// </summary>
        internal static void SetUiCulture(object thread, object culture)
        {
            ((Thread)thread).CurrentUICulture = (CultureInfo)culture;
        }

        internal static void SetMenuChecked(object menuItem, bool isChecked)
        {
            ((MenuItem)menuItem).Checked = isChecked;
        }

        /// <summary>
        /// Unlike `IsDifferent`, this throws `NullReferenceException` when `first` is null.
        /// </summary>
        internal static bool EqualsText(object first, object second)
        {
            return ((string)first).Equals((string)second);
        }
    }
}
