/*
 * Holds the balun measurement's settings groups (height, frequency step, frequency range,
 * measurement distance and auxiliary antenna) and creates each group from SettingsFactory with
 * defaults the first time it is read. CheckSettings validates the frequency range and step
 * together and opens an edit dialog for the step when they don't fit. Clone copies each group
 * through its own Clone, while SetEqualTo shares the source's references. Setting Locked pushes
 * the flag into the range and step groups and then raises UpdateUINotifier.
 */
using System.Xml;

using Daltalix.Measurement.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Specific.AntennaCalibration.antennas;

namespace Daltalix.Measurement.Specific.AntennaCalibration.settingsclasses
{
	/// <summary>
	/// Settings for the balun measurement.
	/// </summary>
	public class BalunMeasurementSettings
	{
		private Params parameters = null;
		private XmlElement heightSettings = null;
		protected XmlElement measurementDistance = null;
		private XmlElement frequencyRange = null;
		private XmlElement auxiliaryAntennaSetup = null;
		private readonly AntcalDefinitionsWrapper antennasDefinitions;

		// XML elements names
		public const string AUXILIARY_ANTENNA = "AuxiliaryAntenna";

		public BalunMeasurementSettings()
		{
			antennasDefinitions = AntcalDefinitionsWrapper.GetInstance();
		}

		public AntcalDefinitionsWrapper AntennasDefinitions
		{
			get { return antennasDefinitions; }
		}

		public XmlElement Height
		{
			get
			{
				// Lazy creation: assigning null through the setter makes the next read rebuild the
				// defaults.
				if (heightSettings == null)
				{
					SettingsFactory s = new SettingsFactory();
					heightSettings = s.getHeightSettings();

					// Fill the height parameter with default value
					(new SettingsGroupWrapper(heightSettings).GetParameter("Height")).Value = "1m";					
				}

				return heightSettings;
			}
			set
			{
				heightSettings = value;
			}
		}

		public Params FrequencyStep
		{
			get
			{
				if(parameters == null)
				{
					SettingsFactory s = new SettingsFactory();
					parameters = s.getFrequencyStepSettings();
				}

				return parameters;
			}
			set
			{
				parameters = value;
			}		
		}

		public XmlElement FrequencyRange
		{
			get
			{
				if(frequencyRange == null)
				{
					SettingsFactory s = new SettingsFactory();
					frequencyRange = s.getFrequencyRangeSettings();
				}

				return frequencyRange;
			}
			set
			{
				frequencyRange = value;
			}		
		}

		public virtual XmlElement MeasurementDistance
		{
			get
			{
				if(measurementDistance == null)
				{		
					SettingsFactory s = new SettingsFactory();
					measurementDistance = s.getMeasurementDistanceSettings();

					// Wrap Measurement distance settings and set initial to 1 m distance
					MeasurementDistanceWrapper messWrapped = new MeasurementDistanceWrapper(measurementDistance);
					messWrapped.Distance = 1000.0;
				}
			
				return measurementDistance;
			}
			set
			{
				measurementDistance = value;
			}		
		}
	
		public XmlElement AuxiliaryAntennaSettings
		{
			get
			{
				if(auxiliaryAntennaSetup == null)
				{
					SettingsFactory s = new SettingsFactory();
					auxiliaryAntennaSetup = s.getAntennaSettings(AUXILIARY_ANTENNA);

					// Populates the new auxiliary antenna element from the shared antenna
					// definitions before it is cached.
					SettingsFactory.FillAntennaSettings(null, null, null, auxiliaryAntennaSetup, AntennasDefinitions);
				}

				return auxiliaryAntennaSetup;
			}
			set
			{
				auxiliaryAntennaSetup = value;
			}				
		}


		public ShowFormHolder AuxiliaryAntennaUncertainityForm
		{
			// Each read builds a new holder, and reading AuxiliaryAntennaSettings here creates
			// that group if it is still null.
			get { return AntennasSettings.createUncertaintiesFormHolder(AuxiliaryAntennaSettings, AntennasDefinitions); }
		}

		bool locked = false;
		public bool Locked
		{
			get { return locked; }
			// The field is assigned inside LockFields rather than here, so Locked and LockFields
			// keep the same state.
			set 
			{
				LockFields(value);

				// Subscribers are told after the lock has been applied, so a UI refresh sees the
				// new state.
				if (UpdateUINotifier != null)
					UpdateUINotifier (this);
			}
		}

		#region UpdateUINotify notifier
		public event UpdateUIEventHandler UpdateUINotifier;
		#endregion

		public bool CheckSettings()
		{
			SettingsValidator sv = new SettingsValidator();
			if (!sv.CheckFR(FrequencyRange))
				return false;
			
			// Whatever happens in the edit dialog, the check still returns false, so the caller
			// has to run CheckSettings again.
			if (!FrequencyStep.CheckParamsvsFR(FrequencyRange))
			{
				CheckEditedData(FrequencyStep);
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Opens a modal dialog on the step parameters. It returns false when the dialog leaves
		/// Settings null, and otherwise copies the edited values back into the passed object.
		/// </summary>
		private static bool CheckEditedData(object d)
		{
			// Frequency step not in editing mode
			if (d == null)
				return true;

			frmParameterFile f = new frmParameterFile((Params)d);
			
			f.ShowDialog();

			if (f.Settings == null)
				return false;

			((Params)d).SetEqualTo(f.Settings);
			
			return true;
		}
		
		/// <summary>
		/// Fields are shared by reference, so later edits through either object show in both. A
		/// null source changes nothing, and locked and antennasDefinitions are not taken from the
		/// source.
		/// </summary>
		public void SetEqualTo(BalunMeasurementSettings source)
		{
			if(source != null)
			{
				this.parameters = source.parameters;
				this.heightSettings = source.heightSettings;
				this.frequencyRange = source.frequencyRange;
				this.measurementDistance = source.measurementDistance;
				this.auxiliaryAntennaSetup = source.auxiliaryAntennaSetup;
			}
		}

		/// <summary>
		/// Groups that are null stay null, so the copy rebuilds defaults on first read. The copy
		/// starts unlocked and has no event subscribers.
		/// </summary>
		public object Clone()
		{
			BalunMeasurementSettings o = new BalunMeasurementSettings();

			if(this.parameters != null)
				o.parameters = (Params) this.parameters.Clone();
			else
				o.parameters = null;

			if(this.heightSettings != null)
				o.heightSettings = (XmlElement)this.heightSettings.Clone();
			else
				o.heightSettings = null;

			if(this.frequencyRange != null)
				o.frequencyRange = (XmlElement)this.frequencyRange.Clone();
			else
				o.frequencyRange = null;

			o.measurementDistance = this.measurementDistance != null ? (XmlElement)this.measurementDistance.Clone() : null;
			o.auxiliaryAntennaSetup = this.auxiliaryAntennaSetup != null ? (XmlElement)this.auxiliaryAntennaSetup.Clone() : null;

			return o;
		}		

		public void LockFields(bool value)
		{
			locked = value;

			// Reading FrequencyRange and FrequencyStep here creates them if needed, so locking
			// always reaches both groups.
			SettingsGroupWrapper sg = new SettingsGroupWrapper(FrequencyRange);
			sg.SetLockedAttribute(value);

			FrequencyStep.Locked = value;
		}
	}
}
