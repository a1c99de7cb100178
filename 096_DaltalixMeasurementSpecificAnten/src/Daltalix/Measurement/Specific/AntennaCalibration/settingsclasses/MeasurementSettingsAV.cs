using System;
using System.Collections.Generic;
using System.Xml;
using Daltalix.Measurement.Specific.AntennaCalibration.antennas;
using Daltalix.Measurement.Settings.settingswrappers;
using Daltalix.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using System.Windows.Forms;
using Daltalix.Plugins;
using System.Resources;

namespace Daltalix.Measurement.Specific.AntennaCalibration.settingsclasses
{
	/// <summary>
	/// MeasurementSettingsAV is an object representation of the settings for this application
	/// It contains references to objects specific to this application, 
    /// but keeps references on generic classes where possible.
	/// </summary>
	public class MeasurementSettingsAV
	{
		protected MEASUREMENT_TYPE activeMeasurementType;

		protected String activePositionID;
        
		protected AFMeasurementSettings afMeasurementSettings;
		protected AntennasSettings antennasSettings;
		protected XmlElement frequencyRange;
		
		private Params frequencyStep;
		
		private bool locked = false;

		// PROTECTIVE ATTENUATOR 
		protected GenericPlugin protectiveAttenuator;

		private int noOfCircularAntennas = 0;
		
		protected DeviceSettings         transmitter;
        protected DeviceSettings         receiver;
                                         
        protected DeviceSettings         mast;
                                         
        protected VSWRMeasurementSettings vswrMeasurementSettings;

        protected ResourceManager resourceManager;

        // Names of the antennas.
        protected String A1Name;
        protected String A2Name;
        protected String A3Name;

		/// <summary>
		/// Default constructor. Uses the default antenna names.
		/// </summary>
		public MeasurementSettingsAV() : this("A1", "A2", "A3")
		{
		}

        public MeasurementSettingsAV(String A1Name, String A2Name, String A3Name)
		{
            this.A1Name = A1Name;
            this.A2Name = A2Name;
            this.A3Name = A3Name;

            resourceManager = (ResourceManager)Loader.getLanguageResource();

            // Both measurement settings receive the same step instance from the lazy FrequencyStep
            // getter, so later edits to the step are seen by AF and VSWR alike.
            AfMeasurementSettings.FrequencyStep = FrequencyStep;
            VswrMeasurementSettings.FrequencyStep = FrequencyStep;

            // Sets the cached FrequencyRange; without this call it stays null until the position
            // or the settings objects change.
            updateActiveMeasuremntType(MEASUREMENT_TYPE.AF);
		}

		public virtual AntennasSettings AntennasSettings
		{
			get
			{
                // Create if not already created
				if (antennasSettings == null)
				{
					// Built once on first access. A3 is then replaced with the settings the
					// factory reads from the antenna definitions.
					SettingsFactory settingsFactory                = new SettingsFactory();

                    // Get the antenna definitions
                    AntcalDefinitionsWrapper antcalDefinitionsSettings = AntcalDefinitionsWrapper.GetInstance();
                    
                    antennasSettings = new AntennasSettings(antcalDefinitionsSettings, 
                                                            A1Name, A2Name, A3Name);

                    // Set A3 settings from the antenna definitions
                    antennasSettings.A3settings = settingsFactory.getAntennaSettings(antcalDefinitionsSettings, A3Name);
				}

				return antennasSettings;
			}

            set { antennasSettings = value; }
		}

		public AFMeasurementSettings AfMeasurementSettings
		{
			get
			{
                if (afMeasurementSettings == null)
                    afMeasurementSettings = new AFMeasurementSettings(true);
                
                return afMeasurementSettings;
			}

			set 
			{ 
                afMeasurementSettings = value;
                // The new object gets the shared step, and the cached range is re-read so it does
                // not keep pointing at the replaced object's range.
                AfMeasurementSettings.FrequencyStep = FrequencyStep;
                updateActiveMeasuremntType(activeMeasurementType);
			}
		}

		public VSWRMeasurementSettings VswrMeasurementSettings
		{
			get
			{
				if (vswrMeasurementSettings == null)
					vswrMeasurementSettings = new VSWRMeasurementSettings();
                                
				return vswrMeasurementSettings;
			}

			set
			{
                vswrMeasurementSettings = value;
                VswrMeasurementSettings.FrequencyStep = FrequencyStep;
                updateActiveMeasuremntType(activeMeasurementType);
			}
		}
		
		
		/// <summary>
        /// Get and set the transmitter settings.
		/// </summary>
        public DeviceSettings Transmitter
        {
            set { transmitter = value; }
            get
            {
                // With no transmitter assigned, the factory's dummy settings are used and kept.
                if (transmitter == null)
                {
                    SettingsFactory settingsFactory = new SettingsFactory();
                    transmitter = settingsFactory.getDummyTransmitterSettings();
                }

                return transmitter;
            }
        }

        /// <summary>
        /// Get and set the receiver settings.
        /// </summary>
        public DeviceSettings Receiver
        {
            set{receiver = value;}
            get
            {
                if (receiver == null)
                {
                    SettingsFactory settingsFactory = new SettingsFactory();
                    receiver = settingsFactory.getDummyReceiverSettings();
                }
                return receiver;

            }
        }

		/// <summary>
		/// Get and set the positioner &amp; turntable settings.
		/// </summary>
        public DeviceSettings Mast
        {
            set { mast = value; }
            get
            {
                if (mast == null)
                {
                    SettingsFactory settingsFactory = new SettingsFactory();
                    mast                            = settingsFactory.getDummyMastSettings();
                }
                
				return mast;
			}
        }


		/// <summary>
		/// Get and set the protective attenuator settings.
		/// </summary>
		public GenericPlugin ProtectiveAttenuator
		{
            set { protectiveAttenuator = value; }

			get
			{
                
                if (protectiveAttenuator == null)
                {
					Daltalix.Measurement.Settings.SettingsFactory settingsFactory = new Daltalix.Measurement.Settings.SettingsFactory();
                    protectiveAttenuator = settingsFactory.getProtectiveAttenuatorSettings();
				}

				return protectiveAttenuator;
			}
        }

		/// <summary>
		/// Controls the checkability of the parameters for the measurement 
		/// settings. May be turned off/on.
		/// </summary>
		public bool Locked
		{
			get { return locked;}

			set
			{
				LockFields(value);
				// LockFields stores the flag, so the getter reflects the new value before the UI
				// is told to refresh.
				NotifyUIUpdate(); // Syncronize the UI.
			}
        }

		/// <summary>
		/// Get the active measurement type.
		/// </summary>
		public MEASUREMENT_TYPE ActiveMeasurementType { get { return activeMeasurementType; } }

		/// <summary>
		/// Get and set the active pos ID.
		/// </summary>
		public String ActivePositionID
		{
			get { return activePositionID; }

			set
			{
				activePositionID = value;

				// The position ID decides the measurement type, which in turn selects whether the
				// AF or the VSWR range is active.
				MEASUREMENT_TYPE newType = Constants.GetMeasurementTypeFromPosID(activePositionID);
                updateActiveMeasuremntType(newType);
			}
		}

		/// <summary>
        /// Get the frequency range of the active measurement.
		/// </summary>
        public XmlElement FrequencyRange
        {
            // This is a cached reference. It is only refreshed through updateActiveMeasuremntType,
            // so anything that replaces the AF or VSWR settings must call it afterwards.
            get { return frequencyRange; }
        }


		/// <summary>
        /// Get and set the measurement step settings.
		/// </summary>
        public virtual Params FrequencyStep
        {
            set
            {
                frequencyStep                   = value;
                // Passes the same instance to both, keeping AF and VSWR on one step definition.
                AfMeasurementSettings.FrequencyStep = FrequencyStep;
                VswrMeasurementSettings.FrequencyStep = FrequencyStep;
                
            }

            get
            {
                if (frequencyStep == null)
                {
					SettingsFactory settingsFactory = new SettingsFactory();
                    frequencyStep = settingsFactory.getFrequencyStepSettings();
                }
				return frequencyStep;
            }
        }

		/// <summary>
		/// Get the number of circular polarized antennas
		/// </summary>
		public int NoOfCircularAntennas { get { return noOfCircularAntennas; } }


        /// <summary>
        /// Update the active measurement type, and then update the 
        /// frequency range.
        /// </summary>
        /// <param name="type"></param>
        protected void updateActiveMeasuremntType(MEASUREMENT_TYPE type)
        {
            activeMeasurementType = type;

            // Every type other than VSWR uses the AF range.
            frequencyRange = AfMeasurementSettings.FrequencyRange;

            if (activeMeasurementType == MEASUREMENT_TYPE.VSWR)
            {
                frequencyRange = VswrMeasurementSettings.FrequencyRange;
            }
        }

        /// <see cref="UpdateUIEventHandler"/>
        public event UpdateUIEventHandler UpdateUINotifier;

		/// <summary>
		/// Validate the state of all settings to check that one measurement is 
		/// possible to be conducted based on the selected settings. This is the 
		/// most simple check, and only exclude impossible states. 
		/// </summary>
        /// <returns>true if class state is valid.</returns>
		public virtual bool CheckSettings()
		{
			//Check antenna settings for polarization.
			if (!CheckAntennasPolarization())
			{
				return false;
			}

			SettingsValidator checker          = new SettingsValidator();

			if (!checker.CheckFR(FrequencyRange))
			{
				return false;
			}

			FrequencyRangeWrapper frequencyRange = new FrequencyRangeWrapper(FrequencyRange);

			if (!Transmitter.CheckFrequencyRange(frequencyRange))
			{
				return false;
			}

			if (!Receiver.CheckFrequencyRange(frequencyRange))
			{
				return false;
			}

			// The dialog lets the user fix the table, but the check still fails. CheckSettings has
			// to be run again afterwards.
			if (!Transmitter.CheckParameterTable(FrequencyRange))
			{
				OpenParameterFileDialog(Transmitter);
				return false;
			}

			if (!Receiver.CheckParameterTable(FrequencyRange))
			{
				OpenParameterFileDialog(Receiver);
				return false;
			}

			// Check settings for parameter file
			SettingsParameterWrapper parameterWrapper = new DeviceDescriptionWrapper((XmlElement)Mast.Description).GetParameter("HeightScan");

			// The mast table is only checked when the HeightScan parameter is "ParameterFile". A
			// missing parameter skips the check.
			if (parameterWrapper != null && parameterWrapper.Value.Equals("ParameterFile"))
			{
				if (!Mast.CheckParameterTable(FrequencyRange))
				{
					OpenParameterFileDialog(Mast);
					return false;
				}
			}

			if (!FrequencyStep.CheckParamsvsFR(FrequencyRange))
			{
				openFRFileDialog(FrequencyStep);
				return false;
			}

			if (!AfMeasurementSettings.CheckSettings())
			{
				return false;
			}

			// If protective attenuator is needed, but not used an alert is sent.
			if (Transmitter.Name.ToLower().Contains("refrad"))
			{
				// A transmitter whose name contains "refrad" (case-insensitive) requires a
				// protective attenuator. Otherwise one is only checked when it is set to something
				// other than "None".
				if (ProtectiveAttenuator == null)
				{
					Daltalix.Common.Messages.Error(resourceManager.GetString("errPafNotSet"));
					return false;
				}
				else if (!checker.CheckMeasurementDataVsFR(ProtectiveAttenuator, FrequencyRange, "errPafNotSet",
				                                           "errFRvsPaf"))
				{
					OpenFactorsFileDialog(ProtectiveAttenuator,
					                      new FSettingsSynchronizer(SynchnorizeWithProtectiveAttenuator),
					                      new MeasurementImporter(new PAParser()));
					return false;
				}
			}
			// Check the settings of the protective attenuator
			else if (ProtectiveAttenuator != null && ProtectiveAttenuator.getCustomName() != "None")
			{
				if (!checker.CheckMeasurementDataVsFR(ProtectiveAttenuator, FrequencyRange, "errPafNotSet",
				                                      "errFRvsPaf"))
				{
					OpenFactorsFileDialog(ProtectiveAttenuator,
					                      new FSettingsSynchronizer(SynchnorizeWithProtectiveAttenuator),
					                      new MeasurementImporter(new PAParser()));
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Counts the circular polarized antennas and checks that their 
		/// polarizations can be combined.
		/// </summary>
		/// <returns>true if the antenna combination is valid.</returns>
		private bool CheckAntennasPolarization()
		{
			List<AntennaSettingsWrapper> antennaSettingsWrappers = new List<AntennaSettingsWrapper>();
			antennaSettingsWrappers.Add(new AntennaSettingsWrapper(AntennasSettings.A1settings));

			antennaSettingsWrappers.Add(new AntennaSettingsWrapper(AntennasSettings.A2settings));

			if (AntennasSettings.A3settings != null)
				antennaSettingsWrappers.Add(new AntennaSettingsWrapper(AntennasSettings.A3settings));


			// Reset on every check. NoOfCircularAntennas only reflects the most recent call to
			// CheckSettings.
			noOfCircularAntennas = 0;

			foreach (AntennaSettingsWrapper antennaSettingsWrapper in antennaSettingsWrappers)
			{
				// Only the exact string "Circular" counts.
				if ((string)antennaSettingsWrapper.TypeParameter.Value == "Circular")
                    noOfCircularAntennas++;
            }


			// Zero or one circular antenna needs no polarization check. Two circular antennas are
			// only accepted as the A1/A2 pair, and both must share a polarization. With three, all
			// three must share one.
			switch (noOfCircularAntennas)
			{
				case 2:
				{
					// A count of 3 means A3 settings exist, so one of the three antennas is not
					// circular.
					if (antennaSettingsWrappers.Count == 3)
					{
						Daltalix.Common.Messages.Error(resourceManager.GetString("Circular2AntennaCombinationError"));
						return false;
					}

					if (!testAntennasPolarization(antennaSettingsWrappers))
					{
						Daltalix.Common.Messages.Error(resourceManager.GetString("CircularPolarizationError"));
						return false;
					}
                    break;
				}

				case 3:
				{
					if (!testAntennasPolarization(antennaSettingsWrappers))
					{
						Daltalix.Common.Messages.Error(resourceManager.GetString("CircularPolarizationError"));
						return false;
					}

					break;
				}
			}

			return true;
		}

		/// <summary>
		/// Synchronizes the UI after the protective attenuator factors have changed.
		/// </summary>
		public bool SynchnorizeWithProtectiveAttenuator(GenericPlugin paPlugin)
		{
			NotifyUIUpdate();
			return true;
		}

		/// <summary>
		/// Lets the user load a factors file for the given measurement data.
		/// </summary>
		protected bool OpenFactorsFileDialog(GenericPlugin measurement, FSettingsSynchronizer handler, MeasurementImporter parser)
		{
			// No data to edit counts as success, so no dialog is shown.
			if (measurement == null)
				return true;

			frmFactors dlg = new frmFactors(new FFSholder(measurement, parser, handler));
			dlg.ShowDialog();

			// Null settings mean the dialog produced nothing to apply, which is reported as false.
			if (dlg.Settings == null)
				return false;

			// The result is only applied if the handler accepts it. With no handler nothing is
			// copied, but the method still returns true.
			if (handler != null && handler(dlg.Settings))
			{
				measurement.SetEqualTo(dlg.Settings);
				NotifyUIUpdate();
			}
			return true;
		}


		private static bool OpenParameterFileDialog(DeviceSettings device)
		{
			// A null device is treated as success without opening a dialog.
			if (device != null)
			{
				frmParameterFile dlg = new frmParameterFile(device);
				dlg.ShowDialog();
				if (dlg.Settings == null)
					return false;

				// Copies into the device's existing Parameters object, so holders of that
				// reference see the change.
				device.Parameters.SetEqualTo(dlg.Settings);
			}
			return true;
		}

		private static bool openFRFileDialog(Params fr)
		{
			if (fr != null)
			{
				frmParameterFile dlg = new frmParameterFile(fr);
				dlg.ShowDialog();
				if (dlg.Settings == null)
					return false;

				// Updates the shared step in place, so the AF and VSWR settings, which hold the
				// same instance, see the new values.
				fr.SetEqualTo(dlg.Settings);
			}
			return true;
		}



        /// <summary>
        /// Updates the wrappers and the container in order to allow them to be syncronized.
        /// </summary>
        /// <param name="source">The source to copy if all values from.</param>
        public void SetEqualTo(MeasurementSettingsAV source)
        {
            if (source == null)
                return;

            // References are shared with the source, not copied. Antenna, step and attenuator
            // settings keep their current values.
            afMeasurementSettings   = source.afMeasurementSettings;
            vswrMeasurementSettings = source.vswrMeasurementSettings;
        	// Must follow the two assignments above so the cached range is taken from the source's
        	// settings objects.
        	updateActiveMeasuremntType(source.activeMeasurementType);
            transmitter             = source.transmitter;
            receiver                = source.receiver;
            mast                    = source.mast;
        }

		#region ICloneable Member

		/// <summary>
		/// Clone the current object instance.
		/// </summary>
		/// <returns>A clone of the current instance.</returns>
		public object Clone()
		{
			// The clone is built with the default antenna names, not this instance's names, and
			// gets its own lazily created step.
			MeasurementSettingsAV clone = new MeasurementSettingsAV();

			clone.afMeasurementSettings = (AFMeasurementSettings)afMeasurementSettings.Clone();

			clone.vswrMeasurementSettings = (VSWRMeasurementSettings)vswrMeasurementSettings.Clone();

			// Refreshes the clone's cached range after its AF and VSWR objects were replaced.
			clone.updateActiveMeasuremntType(activeMeasurementType);

			if (transmitter != null)
				clone.transmitter = (DeviceSettings)transmitter.Clone();

			if (receiver != null)
				clone.receiver = (DeviceSettings)receiver.Clone();

			if (mast != null)
				clone.mast = (DeviceSettings)mast.Clone();


			return clone;
		}

		#endregion

        /// <summary>
        /// Locks all values in the settings classes, so that the can't be changed.
        /// </summary>
        /// <param name="value">Syncronization value.</param>
        public void LockFields(bool value)
        {
            // Calling every getter here creates any lazily built settings, such as the dummy
            // devices, before they are locked.
            locked = value;
            AntennasSettings.Locked = value;
            AfMeasurementSettings.Locked = value;
            VswrMeasurementSettings.Locked = value;
            Transmitter.Locked = value;
            Receiver.Locked = value;
            Mast.Locked = value;
            // Locks the attenuator's inner settings object, not the plugin itself.
            ProtectiveAttenuator.Settings.Locked = value;
        }

        /// <summary>
        /// Sets the frequency range of the AF and VSWR measurements.
        /// </summary>
        /// <param name="start">Start freqeuncy in Xx units</param>
        /// <param name="startUnit">Unit of the frequency.</param>
        /// <param name="stop">Stop freqeuncy in Xx units</param>
        /// <param name="stopUnit">Unit of the frequency.</param>
        public virtual void SetFrequencyRange(double start, String startUnit, double stop, String stopUnit)
        {
            // Both ranges get the same values, whichever measurement type is active.
            SetFrequencyRange(start, startUnit, stop, stopUnit, AfMeasurementSettings.FrequencyRange);
            SetFrequencyRange(start, startUnit, stop, stopUnit, VswrMeasurementSettings.FrequencyRange);
        }

        /// <summary>
        /// Sets the frequency range unless it is locked.
        /// </summary>
        /// <param name="start">Start freqeuncy in Xx units</param>
        /// <param name="startUnit">Unit of the frequency.</param>
        /// <param name="stop">Stop freqeuncy in Xx units</param>
        /// <param name="stopUnit">Unit of the frequency.</param>
        protected static void SetFrequencyRange(double start, String startUnit, double stop, String stopUnit,
                                                XmlElement fr)
        {
            if (fr != null)
            {
                FrequencyRangeWrapper frequencyRange = new FrequencyRangeWrapper(fr);

                // A locked range is left unchanged, without any error.
                if (frequencyRange.Locked)
                    return;

                // NaN leaves that end of the range as it is. The number and unit are joined as
                // text, so 1.5 and "GHz" become "1.5GHz" under a culture that uses a point as the
                // decimal separator.
                if (!double.IsNaN(start))
					frequencyRange.SetStartFreq(start + startUnit);

                if (!double.IsNaN(stop))
                    frequencyRange.SetStopFreq(stop + stopUnit);
            }
        }


        #region Update Control

        /// <summary>
        /// Notify about a change to update the UI.
        /// </summary>
        protected void NotifyUIUpdate()
        {
            // The null check prevents a call when nothing has subscribed.
            if (UpdateUINotifier != null)
                UpdateUINotifier(this);
        }
        #endregion


        /// <summary>
        /// Antennas whose polarization is "None" are ignored. The first other value becomes the
        /// reference, and any differing value fails. For example, X, None, X passes, while X, Y
        /// fails. A null or empty list passes.
        /// </summary>
        public bool testAntennasPolarization(List<AntennaSettingsWrapper> antennaSettingsWrappers)
        {
            if (antennaSettingsWrappers != null)
            {
                String circularPolarization = null;

                foreach (AntennaSettingsWrapper antennaSettingsWrapper in antennaSettingsWrappers)
                {
                    if ((string)antennaSettingsWrapper.Polarization.Value != "None")
                    {
                        if (circularPolarization == null)
                        {
                            circularPolarization = (string)antennaSettingsWrapper.Polarization.Value;
                        }

                        else if (circularPolarization != (string)antennaSettingsWrapper.Polarization.Value)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

    }
}
