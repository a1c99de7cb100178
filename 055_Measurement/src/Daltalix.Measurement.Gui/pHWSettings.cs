/*
 * A WinForms user control lets the user pick a hardware driver from a drop-down and edit that
 * device's settings in a parameter grid. SetData supplies a DeviceSettings object and a driver
 * pool, fills the drop-down with matching driver names and subscribes to the settings' UI notifier
 * so the grid is rebuilt through UpdateUI. A driver is chosen through the drop-down, through
 * SetDriver or by an IEC edit, and each of these paths ends in SetDeviceName. SetDeviceName
 * creates the driver instance and pre-initializes it with the staged interface, address and slot.
 * It then merges a saved or default description into the settings and raises DriverChangedEvent.
 * The fields driverSelectionModified, ignoreSelectionChange and connectionParametersChanged carry
 * state between these calls, and grid edits are saved and forwarded through ParameterEdited.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Resources;
using System.Xml;

using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Gui
{
	public class pHWSettings : UserControl
	{
        private readonly ResourceManager rm;

        public pHWSettings()
        {
            rm = (ResourceManager)Loader.getLanguageResource();
			InitializeComponent();
            // deviceSetting is still null at construction, so this returns at once; the grid is
            // really filled after SetData.
            UpdateUI();
		}
        #region -------------- Properties ------------
        private ComboBox cbDrivers;
        private Container components = null;
        /// <summary>
        /// Set by SetData; it chooses which driver types are listed and is passed to the pool when
        /// an instance is created.
        /// </summary>
        private string DeviceType;
        /// <summary>
        /// tmpIEC, tmpInterface and tmpSlot hold connection values staged by SetDriver,
        /// PreInitFromDescription or an IEC edit, for PreInitDevice to use; tmpIEC also appears in
        /// connection error messages.
        /// </summary>
        private string tmpIEC;
        private string tmpInterface;
        private string tmpSlot;
        private DeviceSettings deviceSetting;
        private IDevice infDevice;
        private DeviceDriverPool DriverPool;
        /// <summary>
        /// Set by SetDriver and by IEC edits; LoadDriverSettings clears it and pre-initializes with
        /// the staged values instead of the saved file's values.
        /// </summary>
        private bool connectionParametersChanged;
        /// <summary>
        /// Parameter names removed from the description after each driver load; null or empty
        /// removes nothing.
        /// </summary>
        private List<string> _IgnoredParameters;
        public List<string> IgnoredParameters
        {
            get { return _IgnoredParameters; }
            set { _IgnoredParameters = value; }
        }
        /// <summary>
        /// When true, the drop-down stays enabled and the saved file is read even if the settings
        /// are Locked; the value is also handed to the grid.
        /// </summary>
        private bool _IgnoreFieldsLock;
        public bool IgnoreFieldsLock
        {
            get { return _IgnoreFieldsLock; }
            set { _IgnoreFieldsLock = value; }
        }
        /// <summary>
        /// True only while SetData fills the drop-down; it suppresses the "Device" ParameterEdited
        /// event and the file read that the programmatic selection would trigger.
        /// </summary>
        private bool driverSelectionModified;
        private pParametersGUI gridParameters;
        /// <summary>
        /// One-shot flag: SelectDeviceDriver sets it before changing the selection, so the next
        /// SelectedIndexChanged is swallowed instead of re-running SetDeviceName.
        /// </summary>
        private bool ignoreSelectionChange;
        #endregion

        public event DriverSelected DriverChangedEvent;
        public event ParameterChangedEventHandler ParameterEdited;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region --------- deviceSettings ---------

        // Update data that was sent to GUI by 
        // editing GUI.
        public void UpdateUI()
        {
            ArrayList gridData;
            if (deviceSetting == null)
            {
                return;
            }
            if (deviceSetting.Description == null)
            {
                return;
            }

            gridData = new ArrayList();
            try
            {
                bool controllerAdded = false;

                // Each element child of the description becomes one SettingsGroupWrapper group in
                // the grid; comments and other non-element nodes are skipped.
                foreach (object node in ((XmlNode)deviceSetting.Description).ChildNodes)
                {
                    if (node.GetType() == typeof(System.Xml.XmlElement))
                    {
                        XmlElement elem = (XmlElement)node;
                        // Don't send "ForceInit".
                        if (elem.Name == "Parameters")
                        {
                            foreach (XmlNode par in elem.ChildNodes)
                            {
                                // ForceInit entries are removed from the description XML itself,
                                // not only from the list shown.
                                if (par.Name == "ForceInit") { elem.RemoveChild(par); }
                            }
                        }
                        gridData.Add(new SettingsGroupWrapper(elem));
                    }
                    // The driver's controller form, if it has one, is added only once, right after
                    // the first child node, as tracked by controllerAdded.
                    if (infDevice.getControllerGui(deviceSetting.DescriptionWrapper) != null && !controllerAdded)
                    {
                        gridData.Add(new ShowFormHolder((Form)infDevice.getControllerGui(deviceSetting.DescriptionWrapper), GetLocalizedText("Controller"), true));
                        controllerAdded = true;
                    }
                }
            }
            catch (Exception err)
            {
                string message = GetLocalizedText("errXMLDefinitionError");
                Log.Error(message, err);
                Messages.Error(message);
            }
            // The settings object itself always goes last in the grid data, even when building the
            // groups failed.
            gridData.Add(deviceSetting);
            gridParameters.IgnoreFieldsLock = IgnoreFieldsLock;
            gridParameters.GridData = gridData;
            // Lock rule: with IgnoreFieldsLock the drop-down is always enabled, otherwise only
            // while the settings are not Locked.
            if (IgnoreFieldsLock)
            {
                cbDrivers.Enabled = true;
            }
            else
            {
                cbDrivers.Enabled = !deviceSetting.Locked;
            }
        }

        public void SetData(DeviceSettings deviceSet, DeviceDriverPool driverPool, string deviceType)
        {
            string[] DriverTypes;
            List<string> available;

            // A null argument leaves the control unchanged.
            if (deviceSet == null) return;
            if (driverPool == null) return;
            if (deviceType == null) return;

            DeviceType = deviceType;
            // Filling the drop-down sets SelectedIndex, which fires cbDrivers_SelectedIndexChanged
            // and so SetDeviceName; this flag makes that call skip the "Device" event and the file
            // read.
            driverSelectionModified = true;
            deviceSetting = deviceSet;
            DriverPool = driverPool;

            // Register to UpdateUI notifier in DeviceSettings structure
            deviceSetting.UpdateUINotifier += new UpdateUIEventHandler(deviceSetting_UpdateUINotifier);

            DriverTypes = new string[] { deviceType };
            // Receivers get a wider list: deviceType "Receiver" lists drivers of five types, while
            // any other type lists only its own drivers.
            if (this.DeviceType == "Receiver")
                DriverTypes = new string[] { "Receiver", "NetworkAnalyzer", "SpectrumAnalyzer", "ImpedanceAnalyzer", "PowerMeter" };

            available = driverPool.GetDeviceNames(DriverTypes);
            if (deviceSetting.Name != null)
            {
                if (available.Contains(deviceSetting.Name))
                {
                    fillCbDrivers(available);
                }
                else
                {
                    // The saved name is not offered, so the pool maps the stored description to
                    // driver info, and the first entry's name replaces the saved one if that
                    // driver is available.
                    var driverNames = driverPool.GetDriverInfo((XmlElement)deviceSetting.Description);
                    if (driverNames != null && driverNames.Count > 0 && available.Contains(driverNames[0].Name))
                    {
                        deviceSetting.Name = driverNames[0].Name;
                        fillCbDrivers(available);
                    }
                    else
                    {
                        // Here the drop-down is left unfilled and no driver is instantiated.
                        Log.log.Fatal("Driver is missing: " + deviceSetting.Name + " <- pHWSettings");
                        Messages.Error(GetLocalizedText("errDriverMissing") + ": " + deviceSetting.Name);
                    }
                }
            }
            else
            {
                Messages.Error(GetLocalizedText("errDriverMissing"));
                Log.log.Fatal("Driver name is null. Driver type " + deviceSetting.Type);
            }
            // Reset so that later user selections are treated as real changes.
            driverSelectionModified = false;
        }

        private void fillCbDrivers(List<string> available)
        {
            if (available != null)
            {
                cbDrivers.Items.Clear();
                cbDrivers.Items.AddRange(available.ToArray());
                // IndexOf gives -1 when the name is absent, which leaves nothing selected; a valid
                // index triggers driver creation through SelectedIndexChanged.
                cbDrivers.SelectedIndex = available.IndexOf(deviceSetting.Name);
            }
        }

        void deviceSetting_UpdateUINotifier(object senderUINotifier)
        {
            UpdateUI();
        }

		public void SetDriver(string name, string interf, string address, string slot)
		{
			if (name == null)
				return;

			// Names not in the drop-down are ignored, and in that case nothing is staged.
			if (!cbDrivers.Items.Contains(name))
				return;

			this.tmpIEC = address;
			this.tmpInterface = interf;
			this.tmpSlot = slot;
			this.connectionParametersChanged = true;

			// Re-selecting the current item raises no change event, so in that case SetDeviceName
			// is called directly to apply the staged connection values.
			if (!cbDrivers.SelectedItem.Equals(name))
			{
				cbDrivers.SelectedItem = name;
			}
			else
			{
				this.SetDeviceName(name);
			}
		}


		public IDevice GetDriver()
		{
			return this.infDevice;
		}

		private string GetLocalizedText( string key )
		{
			string returnMe = this.rm.GetString(key);
			// A missing resource falls back to the key, so a missing "errLoadData" is shown as
			// "errLoadData".
			if (returnMe == null) returnMe = key;
			return returnMe;
		}

		private string GetToolTip(string key)
		{
			string returnMe = this.rm.GetString(key + "_tooltip");
			// Unlike GetLocalizedText, a missing tooltip yields an empty string.
			if (returnMe == null) return "";
			return returnMe;
		}

		/// <summary>
		/// Bound to this control's Validating event in InitializeComponent.
		/// </summary>
		private void pbEditParameters_Click(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (deviceSetting == null || deviceSetting.Parameters == null) return;

			// When the consistency check returns true, no dialog opens; otherwise the parameter
			// file dialog runs and its result, if any, is copied into the settings.
			if( deviceSetting.Parameters.CheckParameterTableConsistency( ( XmlElement )deviceSetting.Description ) ) return;

			frmParameterFile frmPF = new frmParameterFile( deviceSetting );
			frmPF.ShowDialog();
			if(frmPF.Settings != null)
				deviceSetting.Parameters.SetEqualTo(frmPF.Settings);
		}

		/// <summary>
		/// Creates the instance of the device selected.
		/// </summary>
		/// <param name="deviceName"></param>
		private void SetDeviceName(string deviceName)
		{
            if (deviceName == null)
                return;

			try
			{
                // A user selection reports a "Device" parameter change with the new name to
                // ParameterEdited listeners; this is skipped while SetData fills the list.
                if (!driverSelectionModified)
                {
                    SettingsParameterWrapper parameter = new SettingsParameterWrapper("Device", (object)deviceName, new XmlDocument());
                    OnParameterEdited(new ParameterChangedEventArgs(parameter));
                }

                // Each call creates a fresh instance that replaces infDevice, and
                // LoadDriverSettings then builds the settings from it.
                infDevice = (IDevice)this.DriverPool.GetDriverInstance(deviceName, this.DeviceType);
                LoadDriverSettings(infDevice);

                if (DriverChangedEvent != null)
                {
                    var args = new DriverSelectedEventArgs();
                    args.DriverName = infDevice.GetName();
                    args.DriverType = Daltalix.Measurement.Settings.Utils.GetDeviceType(infDevice);
                    DriverChangedEvent(args);
                }
			}
			catch (Exception ex)
			{
                // Any failure in creating or loading is shown and logged as fatal, and
                // DriverChangedEvent is not raised.
                string msg = "Error creating driver instance : \n" + ex.Message;
                Messages.Error(msg);
                Log.log.Fatal(msg, ex);
            }
        }

        private void LoadDriverSettings(IDevice idevice)
        {
            string selectedDriver;
            if (idevice == null) return;
            // The "[None]" driver has nothing to edit, so the grid is disabled.
            gridParameters.Enabled = !idevice.GetName().Equals("[None]");
            selectedDriver = cbDrivers.SelectedItem.ToString();

            try
            {
                // Later rules override earlier ones: with Locked and IgnoreFieldsLock both true
                // the file is read, but driverSelectionModified true turns it off regardless.
                bool read_file_flag = true;
                if (deviceSetting.Locked) read_file_flag = false;
                if (IgnoreFieldsLock) read_file_flag = true;
                if (driverSelectionModified) read_file_flag = false;

                if (read_file_flag)
                {
                    // Saved settings for this driver and type, or null when no file exists.
                    DeviceSettings tmpDevSetting = LoadDeviceSettings(selectedDriver, deviceSetting.Type);
                    XmlDocument xmldoc = new XmlDocument();
                    XmlElement loadedSettings = null;
                    List<string> ignoreList = null;
                    bool retrievedParameters = false;
                    // Staged connection values take priority; Interface and IEC are excluded from
                    // synchronisation so the file's values do not overwrite them.
                    if (connectionParametersChanged)
                    {// connection parameters were changed
                        connectionParametersChanged = false;
                        retrievedParameters = PreInitDevice(this.tmpInterface, this.tmpIEC, this.tmpSlot);
                        ignoreList = new List<string>(new string[] { "Interface", "IEC" });
                        if (retrievedParameters)
                        {
                            xmldoc.LoadXml(idevice.GetDescription());
                            loadedSettings = (XmlElement)xmldoc.FirstChild;
                            // If the description reported by the driver identifies another driver,
                            // the drop-down is switched to it and deviceSetting is left untouched.
                            if (SelectDeviceDriver(loadedSettings)) return;
                        }
                    }
                    else
                    {
                        if (tmpDevSetting != null)
                        {//settings are available in the file
                            // Pre-initialize with the connection values stored in the saved
                            // description.
                            retrievedParameters = PreInitFromDescription((XmlElement)tmpDevSetting.Description);
                        }
                        else
                        {//default settings are used
                            xmldoc = new XmlDocument();
                            xmldoc.LoadXml(idevice.GetDescription());
                            DeviceDescriptionWrapper deviceDescription = new DeviceDescriptionWrapper((XmlElement)xmldoc.FirstChild);
                            SettingsParameterWrapper iec = (SettingsParameterWrapper)deviceDescription.GetParameter("IEC");
                            SettingsParameterWrapper interf = (SettingsParameterWrapper)deviceDescription.GetParameter("Interface");
                            // A default description with a real interface makes the user enter an
                            // address, which is written to the IEC parameter before
                            // pre-initialization reads the description.
                            if (iec != null && interf != null && interf.Value.ToString() != "None")
                            {// connected interface - dialog to enter the address
                                Daltalix.Hardware.Communication.frmDeviceAddress devAddressForm = new Daltalix.Hardware.Communication.frmDeviceAddress();
                                devAddressForm.Show(selectedDriver, iec.Values, iec.Value.ToString());
                                iec.Value = devAddressForm.DeviceAddress;
                            }
                            retrievedParameters = PreInitFromDescription((XmlElement)xmldoc.FirstChild);
                        }
                        // The description is reloaded from the driver after pre-initialization.
                        xmldoc.LoadXml(idevice.GetDescription());
                        loadedSettings = (XmlElement)xmldoc.FirstChild;
                        // A driver switch is attempted only after a successful pre-initialization.
                        if (retrievedParameters && SelectDeviceDriver(loadedSettings)) return;
                    }
                    // loadedSettings is still null only when staged pre-initialization failed, so
                    // the current description is kept and Interface and IEC are excluded from
                    // synchronisation.
                    if (loadedSettings == null)
                    {
                        loadedSettings = (XmlElement)this.deviceSetting.Description;
                        ignoreList = new List<string>(new string[] { "Interface", "IEC" });
                    }
                    if (tmpDevSetting != null)
                    {
                        deviceSetting.SetEqualTo(tmpDevSetting);// update Parameters
                        // Values from the saved description are synchronised into the loaded one,
                        // skipping names in ignoreList.
                        Daltalix.Measurement.Settings.Utils.SynchronizeDevDescParameters(loadedSettings, (XmlElement)tmpDevSetting.Description, ignoreList);
                    }
                    else
                    {
                        // Without a saved file only the name changes, and the parameters are kept.
                        deviceSetting.Name = selectedDriver;
                    }
                    deviceSetting.Description = loadedSettings;
                    RemoveIgnoredParameters();
                }
                // Runs whether or not the file was read, so the grid always shows the current
                // description.
                UpdateUI();
            }
            catch (Daltalix.Hardware.Communication.DeviceInfoException info)
            {
                // Device information exceptions are shown as messages, not as errors.
                Messages.Info(GetLocalizedText("MessageFromDevice") + " " + selectedDriver + Environment.NewLine + info.Message);
            }
            catch (Daltalix.Hardware.Communication.DeviceErrorException err)
            {
                string msgGeneric = GetLocalizedText("errDevice") + " " + selectedDriver;
                Log.Error(msgGeneric, err);
                Messages.Error(msgGeneric + Environment.NewLine + err.Message);
            }
            catch (COMException err)
            {
                // COM failures are reported with the driver name and the staged address.
                string messageGeneric = string.Format(GetLocalizedText("errDeviceConnectionError"), selectedDriver, tmpIEC);
                Log.Error(messageGeneric, err);
                Messages.Error(messageGeneric);
            }
            catch (Exception err)
            {
                string message = GetLocalizedText("errXMLDefinitionError");
                Log.Error(message, err);
                Messages.Error(message);
            }
        }

		/// <summary>
		/// Returns true only when the pool maps the description to a driver name that differs from
		/// the current selection; the caller then stops loading.
		/// </summary>
		private bool SelectDeviceDriver(XmlElement description)
		{
            string deviceName;
            if (deviceSetting != null)
              deviceName = (string)DriverPool.GetDeviceName(description);
            else
              return false;
			if (deviceName != null)
			{
               if (cbDrivers.SelectedItem.ToString() == deviceName)
                   return false;

               ignoreSelectionChange = true;
               cbDrivers.SelectedItem = deviceName;
               return true;
			}

			return false;
		}

		private bool PreInitFromDescription(XmlElement description)
		{
			DeviceDescriptionWrapper deviceDescription;
			if (description != null)
			{
				deviceDescription = new DeviceDescriptionWrapper(description);

                // Interface is read without a null check, while IEC and Slot are optional and
                // become null when absent; the slot is not stored in tmpSlot.
                this.tmpInterface = ((SettingsParameterWrapper)deviceDescription.GetParameter("Interface")).Value.ToString();

				SettingsParameterWrapper ieSP = (SettingsParameterWrapper)deviceDescription.GetParameter("IEC");
                if (ieSP != null)
                    this.tmpIEC = ieSP.Value.ToString();
                else
                    this.tmpIEC = null;

				SettingsParameterWrapper sSP = (SettingsParameterWrapper)deviceDescription.GetParameter("Slot");
                string slotAddress;
                if (sSP != null)
                    slotAddress = sSP.Value.ToString();
                else
                    slotAddress = null;

                return PreInitDevice(tmpInterface, tmpIEC, slotAddress);
            }
			else
			{
				return false;
			}
		}

        private bool PreInitDevice(string interf, string address, string slot)
		{
            // "[None]" and "Demo" skip hardware access and count as success.
            if(infDevice.GetName().Equals("[None]") || infDevice.GetName().Equals("Demo"))
                return true;
		
			try
			{
				infDevice.PreInit(interf, address, slot);

				return true;
			}
			catch (Daltalix.Hardware.Common.Exceptions.IncorrectDeviceConnectedException)
			{
				// A wrong device answering returns false without a message, so callers skip the
				// driver switch.
				return false;
			}
			catch (Exception err)
			{
				// Other failures are reported and also return false.
				string messageGeneric = string.Format(GetLocalizedText("errDeviceConnectionError"), infDevice.GetName(), tmpIEC);
				Log.Error(messageGeneric, err);
				Messages.Error(messageGeneric);

				return false;
			}
		}

		private void RemoveIgnoredParameters()
		{
			if (IgnoredParameters != null && IgnoredParameters.Count > 0)
			{
                // Only parameters in IgnoredParameters are removed, from the current description.
                var devDesc = new DeviceDescriptionWrapper((XmlElement)this.deviceSetting.Description);

                foreach (string key in IgnoredParameters)
                {
                    devDesc.RemoveParameter(key);
                }
            }
        }

        private void SaveDeviceSettings(DeviceSettings devSet)
        {
            try
            {
                // Failures are reported to the user and logged, not thrown.
                Daltalix.Measurement.Settings.Utils.SaveDeviceSettings(devSet);
            }
            catch (Exception err)
            {
                string message = GetLocalizedText("errSaveData");
                Messages.Error(message);
                Log.Error(message, err);
            }
        }

		private DeviceSettings LoadDeviceSettings(string name, string type)
		{
            try
            {
                if (name != null && type != null)
                {
                    // File path example: type "Receiver" and driver "Demo" give <session
                    // dir>/Receiver/Demo.des.
                    string defpath = Paths.DEVICESETTINGS_SESSION_DIR;
                    string file = Path.Combine(defpath, type);
                    file = Path.Combine(file, name + ".des");

                    if (File.Exists(file))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(DeviceSettings));

                        // A read or parse error lands in the catch and yields null, the same
                        // result as a missing file.
                        FileStream fs = new FileStream(file, FileMode.Open);
                        DeviceSettings deviceSettings = (DeviceSettings)serializer.Deserialize(fs);
                        fs.Close();

                        fs = null;
                        return deviceSettings;
                    }
                }
            }
            catch (Exception err)
            {
                string message = GetLocalizedText("errLoadData");
                Messages.Error(message);
                Log.Error(message, err);
            }
			// default settings are used
			return null;
		}

		private void OnParameterEdited(ParameterChangedEventArgs e)
		{
			if (ParameterEdited != null) ParameterEdited(this, e);
		}

		private void cbDrivers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Swallows exactly one selection change after SelectDeviceDriver switched the
			// drop-down.
			if (ignoreSelectionChange)
			{
				ignoreSelectionChange = false;
				return;
			}
			SetDeviceName(cbDrivers.SelectedItem.ToString());
			this.Parent.Focus();
		}
		#endregion
		/// <summary>
		/// Designer layout: the drop-down sits on top, the grid sits 21 pixels below it, Validating
		/// runs pbEditParameters_Click and grid edits go to gridParameters_ParameterEdited.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(pHWSettings));
            cbDrivers = new System.Windows.Forms.ComboBox();
            this.gridParameters = new pParametersGUI();
            SuspendLayout();
            // 
            // cbDrivers
            // 
            cbDrivers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            cbDrivers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cbDrivers.FormattingEnabled = true;
            cbDrivers.Location = new System.Drawing.Point(0, 0);
            cbDrivers.Name = "cbDrivers";
            cbDrivers.Size = new System.Drawing.Size(235, 21);
            cbDrivers.TabIndex = 16;
            cbDrivers.SelectedIndexChanged += new System.EventHandler(cbDrivers_SelectedIndexChanged);

            // 
            // pHWParameters
            // 
            this.gridParameters.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.gridParameters.AutoScroll = true;
            this.gridParameters.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.gridParameters.GridData = ((System.Collections.ArrayList)(resources.GetObject("pHWParameters.GridData")));
            this.gridParameters.HeaderCellText = null;
            this.gridParameters.IgnoreFieldsLock = false;
            this.gridParameters.Location = new System.Drawing.Point(0, 21);
            this.gridParameters.MinimumSize = new System.Drawing.Size(200, 0);
            this.gridParameters.Name = "pHWParameters";
            this.gridParameters.Size = new System.Drawing.Size(240, 465);
            this.gridParameters.TabIndex = 15;
            this.gridParameters.ParameterEdited += new ParameterChangedEventHandler(gridParameters_ParameterEdited);

            // 
            // pHWSettings
            // 
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.cbDrivers);
            this.Controls.Add(gridParameters);
            this.MinimumSize = new System.Drawing.Size(240, 0);
            this.Name = "pHWSettings";
            this.Size = new System.Drawing.Size(240, 530);
            this.Validating += new System.ComponentModel.CancelEventHandler(pbEditParameters_Click);
            this.ResumeLayout(false);
        }

        private void gridParameters_ParameterEdited(object sender, ParameterChangedEventArgs e)
        {
            if (e != null)
            {
                // Only an IEC edit causes a reconnect: the interface, address and slot are staged
                // from the description, and the selected driver is reloaded with them.
                if (deviceSetting != null && deviceSetting.Description != null && e.Parameter != null && e.Parameter.Name.Equals("IEC"))
                {
                    DeviceDescriptionWrapper devDesc = new DeviceDescriptionWrapper((XmlElement)this.deviceSetting.Description);
                    this.tmpInterface = ((SettingsParameterWrapper)devDesc.GetParameter("Interface")).Value.ToString();

                    // get "IEC/Network Address" String
                    this.tmpIEC = ((SettingsParameterWrapper)devDesc.GetParameter("IEC")).Value.ToString();
                    // A missing Slot parameter keeps the previously staged tmpSlot.
                    SettingsParameterWrapper slot = (SettingsParameterWrapper)devDesc.GetParameter("Slot");
                    // get "Slot Number" String
                    if (slot != null)
                        this.tmpSlot = slot.Value.ToString();

                    this.connectionParametersChanged = true;

                    SetDeviceName(cbDrivers.SelectedItem.ToString());
                }

                // Every non-null edit, IEC or not, is passed on to be saved.
                SaveDeviceSettings(deviceSetting);
            }

            // pass the event on
            OnParameterEdited(e);
        }

        
    }
}
