/*
 * Holds one antenna-calibration measurement setup as separate XML setting groups plus a Params
 * frequency step. The init constructor fills the groups from SettingsFactory, and the properties
 * then hand out and replace those same objects. Locking goes through LockFields, which stamps a
 * locked attribute onto the groups and the step; setting Locked also raises UpdateUINotifier so
 * views can refresh. CheckSettings validates the frequency range and step together and may open a
 * dialog that edits the step in place. Clone builds an independent deep copy, while SetEqualTo
 * only shares another instance's objects.
 */
using System;
using System.Reflection;
using System.Xml;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Specific.AntennaCalibration.settingsclasses
{
	/// <summary>
	/// The wrapper class for all settings.
	/// </summary>
	public class AFMeasurementSettings
	{
        [Obfuscation(Exclude = true, ApplyToMembers = false)]
        protected XmlElement measurementConfiguration;
        [Obfuscation(Exclude = true, ApplyToMembers = false)]
        protected XmlElement polarization;
        [Obfuscation(Exclude = true, ApplyToMembers = false)]
        protected XmlElement measurementDistance;
        [Obfuscation(Exclude = true, ApplyToMembers = false)]
        protected XmlElement receiveAntenna;
        [Obfuscation(Exclude = true, ApplyToMembers = false)]
        protected XmlElement transmittAntennaHeight;
        [Obfuscation(Exclude = true, ApplyToMembers = false)]
        protected Params frequencyStep;
        [Obfuscation(Exclude = true, ApplyToMembers = false)]
        protected XmlElement frequencyRange;
        [Obfuscation(Exclude = true, ApplyToMembers = false)]
        protected Boolean locked;

        /// <summary>
        /// Manadatory default constructor
        /// </summary>
        private AFMeasurementSettings()
            : this( false )
        {
        }

		/// <summary>
		/// Creates empty settings, or default settings if init is true.
		/// </summary>
        public AFMeasurementSettings( Boolean init )
		{
			// With init false every group stays null and locked stays false, so callers must
			// assign the groups before use.
			if ( init )
			{
				SettingsFactory factory = new SettingsFactory();
				measurementConfiguration = factory.getMeasurementConfigurationSettings();
				polarization = factory.getPolarizationSettings();
				measurementDistance = factory.getMeasurementDistanceSettings();
				receiveAntenna = factory.getReceiveAntennaSettings();
				transmittAntennaHeight = factory.getTransmittAntennaHeightSettings();

				frequencyStep = factory.getFrequencyStepSettings();
				frequencyRange = factory.getFrequencyRangeSettings();

				// The wrapper is discarded at once, so the 1000.0 distance is written into the
				// factory-made measurementDistance element itself, overriding the factory value.
				new MeasurementDistanceWrapper(measurementDistance).Distance=1000.0;
			}
        }

        public virtual XmlElement Polarization
		{
			get
			{
                return polarization;
			}
			set
			{
                polarization = value;
			}
		}

		public virtual XmlElement MeasurementDistance
		{
			get
			{
				return measurementDistance;
			}
			set
			{
				measurementDistance = value;
			}
		}
		
		public virtual XmlElement ReceiveAntenna
		{
			get
			{
				return receiveAntenna;
			}
			set
			{
				receiveAntenna = value;
			}
		}

		public Params FrequencyStep
		{
			get
			{
				return frequencyStep;
			}
			set
			{
				frequencyStep = value;
			}
		}

		public XmlElement FrequencyRange
		{
			get
			{
				return frequencyRange;
			}
			set
			{
				frequencyRange = value;
			}
		}

		/// <summary>
		/// Reading gives the stored flag; writing goes through LockFields so the XML groups and the
		/// step stay in step with the flag.
		/// </summary>
		public Boolean Locked
		{
			get
			{
				return locked;
			}
			set
			{
				LockFields( value );
				// The event is raised only after all fields are locked or unlocked, so handlers
				// see the final state.
				if ( UpdateUINotifier != null )
                {
					UpdateUINotifier( this );
                }
			}
		}

        public virtual XmlElement TransmittAntennaHeight
		{
			get
			{
				return transmittAntennaHeight;
			}
			set
			{
				transmittAntennaHeight = value;
			}
		}

        public XmlElement MeasurementConfiguration
        {
            get
            {
                return measurementConfiguration;
            }
            set
            {
                measurementConfiguration = value;
            }
        }

        [Obfuscation(Exclude = true, ApplyToMembers = false)]
        public event UpdateUIEventHandler UpdateUINotifier;

		/// <summary>
		/// Checks settings for correctness (eg. if frequency step in params
		/// is correct for specified frequency range).
		/// Shows dialog to interact with user if the frequency step does not fit the range.
		/// </summary>
		/// <returns>true if no errors encountered</returns>
        [Obfuscation(Exclude = true, ApplyToMembers = false)]
        public bool CheckSettings()
		{
            // The range is checked first because the step check below compares against it; a bad
            // range returns false without any dialog.
            if ( !(new SettingsValidator().CheckFR(FrequencyRange)) )
			{
				return false;
			}
            if ( FrequencyStep.CheckParamsvsFR(FrequencyRange) )
            {
                return true;
            }
			// Returns false even when the dialog supplies new values, so a corrected step is
			// accepted only on a later call to CheckSettings.
			showFrequencySettingsFormUntillCorrect(FrequencyStep);
			return false;
		}

		/// <summary>
		/// Shows the dialog once. When it returns no settings the result is false; otherwise the
		/// values are copied into the passed Params object, so the instance held by FrequencyStep
		/// changes without replacing the reference.
		/// </summary>
		private static bool showFrequencySettingsFormUntillCorrect(Params settings)
		{
			// A null Params counts as success and no dialog is shown.
			if (settings == null)
			{
				return true;
			}
			frmParameterFile frm = new frmParameterFile(settings);
			frm.ShowDialog();
			if (frm.Settings == null)
			{
				return false;
			}
			settings.SetEqualTo(frm.Settings);
			return true;
		}

        /// <summary>
        /// Copies references, not contents: afterwards both instances share the same XmlElement and
        /// Params objects, so edits through one are visible in the other. measurementConfiguration
        /// and locked are not copied, and a null source leaves everything unchanged.
        /// </summary>
        public void SetEqualTo(AFMeasurementSettings source)
		{
            if (source != null)
            {
                measurementDistance = source.measurementDistance;
                polarization = source.polarization;
                receiveAntenna = source.receiveAntenna;
                transmittAntennaHeight = source.transmittAntennaHeight;
                frequencyStep = source.frequencyStep;
                frequencyRange = source.frequencyRange;
            }
		}

		/// <summary>
		/// Clones a given characteristic.
		/// </summary>
		/// <returns>Clone of a given characteristic</returns>
		public object Clone()
		{
            // Do a deep copy
            AFMeasurementSettings newSettings = new AFMeasurementSettings();

            if ( polarization!= null )
            {
                // XmlNode.Clone copies the element together with its child nodes, so the new
                // groups can be edited without touching these ones.
                newSettings.polarization = (XmlElement)polarization.Clone();
            }
            else
            {
                newSettings.polarization = null;
            }

            if ( measurementDistance != null )
            {
                newSettings.measurementDistance = (XmlElement)measurementDistance.Clone();
            }
            else
            {
                newSettings.measurementDistance = null;
            }

            if ( receiveAntenna != null )
            {
                newSettings.receiveAntenna = (XmlElement)receiveAntenna.Clone();
            }
            else
            {
                newSettings.receiveAntenna = null;
            }
            if ( transmittAntennaHeight != null )
            {
                newSettings.transmittAntennaHeight = (XmlElement)transmittAntennaHeight.Clone();
            }
            else
            {
                newSettings.transmittAntennaHeight = null;
            }
            if ( frequencyStep != null )
            {
                // The copy's depth here depends on Params.Clone.
                newSettings.frequencyStep = (Params) frequencyStep.Clone();
            }
            else
            {
                newSettings.frequencyStep = null;
            }
            if ( frequencyRange != null )
            {
                newSettings.frequencyRange = ( XmlElement)frequencyRange.Clone();
            }
            else
            {
                newSettings.frequencyRange = null;
            }

            if ( measurementConfiguration != null )
            {
                newSettings.measurementConfiguration = (XmlElement)measurementConfiguration.Clone();
            }
            else
            {
                newSettings.measurementConfiguration = null;
            }

            return newSettings;
        }

		/// <summary>
		/// Sets the flag directly and does not raise UpdateUINotifier; only the Locked setter does.
		/// Polarization and measurementConfiguration are not given a locked attribute.
		/// </summary>
		public void LockFields(Boolean value)
		{
            locked=value;
            if ( this.measurementDistance != null )
            {
                // A fresh wrapper is made for each group because it only writes the attribute onto
                // the element it is given.
                new SettingsGroupWrapper(this.MeasurementDistance).SetLockedAttribute(value);
            }
            if ( this.transmittAntennaHeight != null )
            {
                new SettingsGroupWrapper(this.transmittAntennaHeight).SetLockedAttribute(value);
            }
            if ( this.receiveAntenna != null )
            {
                new SettingsGroupWrapper(this.receiveAntenna).SetLockedAttribute(value);
            }
            if ( this.frequencyRange != null )
            {
                new SettingsGroupWrapper(this.frequencyRange).SetLockedAttribute(value);
            }
            frequencyStep.Locked=value;
		}

        /// <summary>
        /// Lets subclasses raise the same refresh event the Locked setter raises; nothing happens
        /// when no handler is attached.
        /// </summary>
        protected void NotifyUIUpdate()
        {
			if ( UpdateUINotifier != null )
            {
				UpdateUINotifier( this );
            }
        }
	}
}
