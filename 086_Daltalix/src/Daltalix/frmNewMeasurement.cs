/*
 * Shows the measurement plugins described by the main form, marks unlicensed ones as demo, and
 * shows the selected entry's description. On Ok or double-click it loads the chosen plugin DLL
 * through the main form, applies a saved session template if one exists, gives it a custom name
 * not used by any loaded measurement, then registers and configures it. The form keeps the main
 * form, the language resources and the description list. List box positions match description
 * positions, and most work goes through small internal static helpers that cast their object
 * arguments to the concrete type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Resources;

using Daltalix.Common;
using Daltalix.Plugins;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings.settingswrappers;
using Daltalix.Measurement.Settings;
using System.Xml;

namespace Daltalix
{
    public class frmNewMeasurement : Form
    {
        #region Private members
        private readonly frmMain mainForm;
        private readonly ResourceManager resources;
        /// <summary>
        /// Replaced in the constructor by the main form's descriptions; index N here must match
        /// item N of listMeasurements.
        /// </summary>
        private List<PluginDescription> measurementDescriptions = new List<PluginDescription>();
        #endregion
        #region Public properties
        /// <summary>
        /// The getter turns a null list into an empty one, so a null list from the main form gives
        /// an empty dialog instead of failing.
        /// </summary>
        public List<PluginDescription> MeasurementDescriptions
        {
            get
            {
                if (measurementDescriptions == null)
                {
                    measurementDescriptions = new List<PluginDescription>();
                }
                return measurementDescriptions;
            }
            set
            {
                measurementDescriptions = value;
            }
        }
        #endregion
        /// <summary>
        /// Order matters: controls must exist before ApplyLanguage sets their text, and resources
        /// must be loaded before ApplyLanguage and GetLocalizedText use them.
        /// </summary>
        public frmNewMeasurement(frmMain parent)
        {
            if (parent == null)
            {
                // A null parent throws at once, because every later step reads mainForm.
                throw new NullReferenceException("Parent form can not be null");
            }
            else
            {
                mainForm = parent;
            }
            MeasurementDescriptions = mainForm.MeasurementDescriptions;
            InitializeComponent();
            resources = (ResourceManager)GetLanguageResource();
            ApplyLanguage();
            // Adds one item per description in list order, which keeps list box indexes aligned
            // with MeasurementDescriptions. For example, an unlicensed plugin named "Noise"
            // appears as "Noise (Demo)", with "Demo" localized when a resource exists for it.
            for (int index = 0; index < GetDescriptionCount(MeasurementDescriptions); index++)
            {
                PluginDescription description = MeasurementDescriptions[index];
                string name = GetLocalizedText((string)GetPluginName(description));
                if (!HasValidLicence(description))
                {
                    name = (string)ConcatFour(name, " (", GetLocalizedText("Demo"), ")");
                }
                AddListItem(GetListItems(listMeasurements), name);
            }
        }
        /// <summary>
        /// Frees the designer component container only on explicit disposal, then lets the base
        /// form release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    DisposeContainer(components);
                }
            }
            base.Dispose(disposing);
        }
        #region Windiws forms designer generated code
        private Button btnCancel;
        private Button btnOk;
        private System.ComponentModel.Container components;
        private GroupBox groupMsmntDescription;
        private Label lblMsmntDescription;
        private ListBox listMeasurements;
        /// <summary>
        /// Replaces the fixed designer texts with localized strings; a key missing from the
        /// resources yields a null string.
        /// </summary>
        private void ApplyLanguage()
        {
            SetText(groupMsmntDescription, GetResourceString(resources, "Description"));
            SetText(this, GetResourceString(resources, "NewMeasurement"));
            SetText(btnOk, GetResourceString(resources, "Ok"));
            SetText(btnCancel, GetResourceString(resources, "Cancel"));
        }
        #endregion
        #region Window controll events
        /// <summary>
        /// Returns false when nothing is selected or the plugin fails to load, so the caller keeps
        /// the dialog open. A failing template is logged and shown, but the measurement is still
        /// created without it.
        /// </summary>
        private bool CreateMeasurement()
        {
            IMeasurement measurement;
            string customName;
            string templatePath;
            List<IMeasurement> loadedMeasurements;
            int counter;
            string name;
            int i;
            if (GetSelectedIndex(listMeasurements) > -1)
            {
                // Passes false so the plugin is neither registered nor shown yet; registration and
                // configuration happen at the end once the name is final.
                measurement = (IMeasurement)LoadPlugin(mainForm, GetDllPath(MeasurementDescriptions[GetSelectedIndex(listMeasurements)]), false);
                if (measurement == null)
                {
                    ShowError(GetResourceString(resources, "errMeasurementCreationError"), MessageBoxButtons.OK);
                    LogError(GetResourceString(resources, "errMeasurementCreationError"));
                    return false;
                }
                customName = (string)GetCustomName(measurement);
                // Plain concatenation with no separator added: a measurement named "Noise" maps to
                // SESSION_DIR followed by "Noise.tpl".
                templatePath = (string)ConcatThree(Paths.SESSION_DIR, GetMeasurementName(measurement), ".tpl");
                if (FileExists(templatePath))
                {
                    try
                    {
                        // The wrapper is built from the measurement info taken before the template
                        // is loaded.
                        MeasurementDescriptionWrapper descriptionWrapper = new MeasurementDescriptionWrapper((XmlElement)GetMeasurementInfo(measurement));
                        // The version is read before loading so a template that changes it can be
                        // detected.
                        string version = (string)GetVersion(measurement);
                        LoadFromXml2(measurement, templatePath);
                        if (IsNotEqual(GetVersion(measurement), version))
                        {
                            // When the template reports a different version, the plugin is loaded
                            // again fresh, discarding the state the template loaded.
                            measurement = (IMeasurement)LoadPlugin(mainForm, GetDllPath(MeasurementDescriptions[GetSelectedIndex(listMeasurements)]), false);
                        }
                        XmlElement info = (XmlElement)GetMeasurementInfo(measurement);
                        List<string> excluded = new List<string>(); excluded.Add("Date");
                        // SetEqual gets the current info element and an exclusion list holding
                        // only "Date".
                        descriptionWrapper.SetEqual(info, excluded);
                        // Empties six per-job fields: order number, customer address and four
                        // remarks. A null parameter is skipped by ResetParameter.
                        ClearParameter(GetOrderNo(descriptionWrapper));
                        ClearParameter(GetCustomerAddress(descriptionWrapper));
                        ClearParameter(GetRemark(descriptionWrapper));
                        ClearParameter(GetRemark1(descriptionWrapper));
                        ClearParameter(GetRemark2(descriptionWrapper));
                        ClearParameter(GetRemark3(descriptionWrapper));
                        // Writes the wrapper's XML content back into the measurement's info
                        // element, replacing its children.
                        SetInnerXml(info, GetInnerXml(GetWrappedElement(descriptionWrapper)));
                    }
                    catch (Exception ex)
                    {
                        string message = (string)GetResourceString(resources, "errTemplateLoad");
                        LogException(Log.log, message, ex);
                        ShowErrorMessage(message);
                    }

                }
                loadedMeasurements = mainForm.LoadedMeasurements;
                counter = 0;
                name = customName;
                // Finds a free name by appending a counter to the base name and rescanning from
                // the start after each clash. Setting i to -1 makes the loop increment restart at
                // 0. Example: base "M" with "M" and "M1" loaded gives "M1", then a rescan hits
                // "M1" and gives "M2", which is kept. The comparison is a case-sensitive string
                // equality.
                for (i = 0; i < GetMeasurementCount(loadedMeasurements); i++)
                {
                    if (StringEquals(GetCustomName(loadedMeasurements[i]), name))
                    {
                        counter++;
                        name = (string)ConcatObjects(customName, counter);
                        i = -1;
                    }
                }
                // The name is set before registering, so the main form sees the final unique name.
                SetCustomName(measurement, name);
                RegisterMeasurement(measurement, mainForm);
                ConfigureMeasurement(measurement, true);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sets the parameter's value to an empty string; null is ignored so missing template
        /// fields cause no error.
        /// </summary>
        private static void ResetParameter(object parameter)
        {
            if (null != parameter)
            {
                SetParameterValue(parameter, string.Empty);
            }
        }
        #endregion

        /// <summary>
        /// Falls back to the key itself when no resource exists, so an unlocalized plugin name is
        /// shown unchanged.
        /// </summary>
        private string GetLocalizedText(string key)
        {
            string text;
            text = (string)GetResourceString(resources, key ?? "");

            if (text == null)
            {
                text = key;
            }
            return text;
        }

        /// <summary>
        /// Looks up key plus "_tooltip", e.g. "Ok" becomes "Ok_tooltip", and returns an empty
        /// string rather than null when that entry is missing.
        /// </summary>
        private string GetTooltip(string key)
        {
            string tooltip = (string)GetResourceString(resources, ConcatStrings(key, "_tooltip"));
            if (tooltip == null)
                return "";
            return tooltip;
        }

        /// <summary>
        /// Builds and positions the controls and wires the list and button events; the texts set
        /// here are defaults that ApplyLanguage overwrites.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resourceManager = new ComponentResourceManager(typeof(frmNewMeasurement));
            groupMsmntDescription = new System.Windows.Forms.GroupBox();
            lblMsmntDescription = new System.Windows.Forms.Label();
            btnOk = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            listMeasurements = new System.Windows.Forms.ListBox();
            groupMsmntDescription.SuspendLayout();
            this.SuspendLayout();
            groupMsmntDescription.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            groupMsmntDescription.Controls.Add(lblMsmntDescription);
            groupMsmntDescription.Location = new System.Drawing.Point(192, 0);
            groupMsmntDescription.Name = "groupMsmntDescription";
            groupMsmntDescription.Size = new System.Drawing.Size(153, 233);
            groupMsmntDescription.TabIndex = 1;
            groupMsmntDescription.TabStop = false;
            SetText(groupMsmntDescription, "Description");
            lblMsmntDescription.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lblMsmntDescription.FlatStyle = System.Windows.Forms.FlatStyle.System;
            lblMsmntDescription.Location = new System.Drawing.Point(8, 16);
            lblMsmntDescription.Name = "lblMsmntDescription";
            lblMsmntDescription.Size = new System.Drawing.Size(137, 214);
            lblMsmntDescription.TabIndex = 6;
            btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
            btnOk.Location = new System.Drawing.Point(192, 244);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(75, 23);
            btnOk.TabIndex = 2;
            btnOk.Text = "Ok";
            btnOk.Click += this.btnOk_Click;
            btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            btnCancel.Location = new System.Drawing.Point(273, 244);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 23);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "Cancel";
            btnCancel.Click += this.btnCancel_Click;
            listMeasurements.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            listMeasurements.Location = new System.Drawing.Point(8, 8);
            listMeasurements.Name = "listMeasurements";
            listMeasurements.Size = new System.Drawing.Size(177, 225);
            listMeasurements.TabIndex = 4;
            listMeasurements.SelectedIndexChanged += this.listMeasurements_SelectedIndexChanged;
            listMeasurements.DoubleClick += this.listMeasurements_DoubleClick;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(352, 279);
            this.Controls.Add(listMeasurements);
            this.Controls.Add(btnCancel);
            this.Controls.Add(btnOk);
            this.Controls.Add(groupMsmntDescription);
            this.Icon = (System.Drawing.Icon)resourceManager.GetObject("$this.Icon");
            this.Name = "frmNewMeasurement";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "New measurement";
            groupMsmntDescription.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #region Event handlers
        private void listMeasurements_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignores an index past the end of the descriptions, so a list item without a matching
            // description never causes an out-of-range read.
            if (GetDescriptionCount(MeasurementDescriptions) <= GetSelectedIndex(listMeasurements))
            {
                return;
            }
            // Index -1 means nothing is selected, and the previous description text stays.
            if (GetSelectedIndex(listMeasurements) > -1)
            {
                SetText(lblMsmntDescription, GetDescription(MeasurementDescriptions[GetSelectedIndex(listMeasurements)]));
            }
        }
        private void listMeasurements_DoubleClick(object sender, EventArgs e)
        {
            // Closes only when creation succeeded, so after a load failure the user can pick
            // another entry.
            if (CreateMeasurement())
            {
                CloseForm(this);
            }
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            CloseForm(this);
        }
        /// <summary>
        /// Same path as a double-click on the list.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            if (CreateMeasurement())
            {
                CloseForm(this);
            }
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Each helper below casts its object arguments to the expected type, so passing a
        /// different type throws InvalidCastException.
        /// </summary>
        internal static object GetLanguageResource()
        {
            return Loader.getLanguageResource();
        }

        internal static object GetPluginName(object description)
        {
            return ((PluginDescription)description).Name;
        }

        internal static bool HasValidLicence(object description)
        {
            return ((PluginDescription)description).IsLicenceValid;
        }

        /// <summary>
        /// string.Concat treats null parts as empty, so a null localized text still yields a
        /// string.
        /// </summary>
        internal static object ConcatFour(object first, object second, object third, object fourth)
        {
            return string.Concat((string)first, (string)second, (string)third, (string)fourth);
        }

        internal static object GetListItems(object listBox)
        {
            return ((ListBox)listBox).Items;
        }

        internal static int AddListItem(object items, object item)
        {
            return ((ListBox.ObjectCollection)items).Add(item);
        }

        internal static int GetDescriptionCount(object descriptions)
        {
            return ((List<PluginDescription>)descriptions).Count;
        }

        internal static void DisposeContainer(object container)
        {
            ((Container)container).Dispose();
        }

        internal static object GetResourceString(object resourceManager, object key)
        {
            return ((ResourceManager)resourceManager).GetString((string)key);
        }

        internal static void SetText(object control, object text)
        {
            ((Control)control).Text = (string)text;
        }

        internal static int GetSelectedIndex(object listControl)
        {
            return ((ListControl)listControl).SelectedIndex;
        }

        internal static object GetDllPath(object description)
        {
            return ((PluginDescription)description).Dllpath;
        }

        /// <summary>
        /// Passes registerandshow on to the main form's plugin loader and returns its result, which
        /// CreateMeasurement treats as null on failure.
        /// </summary>
        internal static object LoadPlugin(object mainForm, object dllPath, bool registerandshow)
        {
            return ((frmMain)mainForm).LoadPluginFromFile((string)dllPath, registerandshow);
        }

        internal static DialogResult ShowError(object message, MessageBoxButtons buttons)
        {
            return Messages.Error((string)message, buttons);
        }

        internal static void LogError(object message)
        {
            Log.Error((string)message);
        }

        internal static object GetCustomName(object measurement)
        {
            return ((IMeasurement)measurement).getCustomName();
        }

        internal static object GetMeasurementName(object measurement)
        {
            return ((IMeasurement)measurement).getName();
        }

        internal static object ConcatThree(object first, object second, object third)
        {
            return string.Concat((string)first, (string)second, (string)third);
        }

        internal static bool FileExists(object path)
        {
            return Daltalix.Common.FileOperations.FileExists((string)path);
        }

        internal static object GetMeasurementInfo(object measurement)
        {
            return ((IMeasurement)measurement).getMeasurementInfo();
        }

        internal static object GetVersion(object measurement)
        {
            return ((IMeasurement)measurement).getVersion();
        }

        internal static void LoadFromXml2(object measurement, object path)
        {
            ((IMeasurement)measurement).LoadFromXml((string)path);
        }

        /// <summary>
        /// Compares string values rather than references; two nulls count as equal.
        /// </summary>
        internal static bool IsNotEqual(object first, object second)
        {
            return (string)first != (string)second;
        }

        internal static object GetOrderNo(object wrapper)
        {
            return ((MeasurementDescriptionWrapper)wrapper).OrderNoParameter;
        }

        internal static void ClearParameter(object parameter)
        {
            ResetParameter(parameter);
        }

        internal static object GetCustomerAddress(object wrapper)
        {
            return ((MeasurementDescriptionWrapper)wrapper).CustomerAddressParameter;
        }

        internal static object GetRemark(object wrapper)
        {
            return ((MeasurementDescriptionWrapper)wrapper).RemarkParameter;
        }

        internal static object GetRemark1(object wrapper)
        {
            return ((MeasurementDescriptionWrapper)wrapper).Remark1Parameter;
        }

        internal static object GetRemark2(object wrapper)
        {
            return ((MeasurementDescriptionWrapper)wrapper).Remark2Parameter;
        }

        internal static object GetRemark3(object wrapper)
        {
            return ((MeasurementDescriptionWrapper)wrapper).Remark3Parameter;
        }

        internal static object GetWrappedElement(object wrapper)
        {
            return ((SettingsGroupWrapper)wrapper).WrappedElement;
        }

        internal static object GetInnerXml(object node)
        {
            return ((XmlNode)node).InnerXml;
        }

        internal static void SetInnerXml(object node, object xml)
        {
            ((XmlNode)node).InnerXml = (string)xml;
        }

        internal static void LogException(object log, object message, object exception)
        {
            ((log4net.ILog)log).Error(message, (Exception)exception);
        }

        internal static void ShowErrorMessage(object message)
        {
            Messages.Error((string)message);
        }

        /// <summary>
        /// Value equality of the two strings, used for the duplicate-name check.
        /// </summary>
        internal static bool StringEquals(object first, object second)
        {
            return (string)first == (string)second;
        }

        /// <summary>
        /// Uses the object overload, so the counter is turned into text: "M" and 2 give "M2".
        /// </summary>
        internal static object ConcatObjects(object first, object second)
        {
            return string.Concat(first, second);
        }

        internal static int GetMeasurementCount(object measurements)
        {
            return ((List<IMeasurement>)measurements).Count;
        }

        internal static void SetCustomName(object measurement, object name)
        {
            ((IMeasurement)measurement).setCustomName((string)name);
        }

        internal static void RegisterMeasurement(object measurement, object application)
        {
            ((IMeasurement)measurement).register((IBaseApplication)application);
        }

        internal static void ConfigureMeasurement(object measurement, bool registerandshow)
        {
            ((IMeasurement)measurement).Configure(registerandshow);
        }

        /// <summary>
        /// Stores the value as given; ResetParameter passes an empty string.
        /// </summary>
        internal static void SetParameterValue(object parameter, object value)
        {
            ((SettingsParameterWrapper)parameter).Value = value;
        }

        internal static object ConcatStrings(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        internal static object GetDescription(object description)
        {
            return ((PluginDescription)description).Description;
        }

        /// <summary>
        /// Closing the form ends the dialog whether it was shown modal or modeless.
        /// </summary>
        internal static void CloseForm(object form)
        {
            ((Form)form).Close();
        }
        #endregion
    }
}
