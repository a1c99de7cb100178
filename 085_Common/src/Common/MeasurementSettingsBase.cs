/*
 * Holds the shared settings of a measurement (frequency range, frequency step, limit, measurement
 * distance, transmitter and receiver) and validates them against each other. When a property is
 * read while its field is null, a SettingsFactory default is created and stored, so getters return
 * null only if the factory does. CheckSettings runs its checks in a fixed order. Where a parameter
 * table does not fit the frequency range, it opens a modal dialog for that item and still returns
 * false. Derived classes extend the checks, LockFields and cloning, and raise UI refreshes through
 * UpdateUINotifier.
 */
using System.Resources;
using System.Windows.Forms;
using System.Xml;

using Daltalix.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Base
{
    public class MeasurementSettingsBase
    {
        protected XmlElement frequencyRange;
        protected Params frequencyStep;
        protected Params limit;
        /// <summary>
        /// Written only by LockFields; the Locked getter reads it back.
        /// </summary>
        protected bool locked;
        protected XmlElement measurementDistance;
        protected DeviceSettings receiver;
        protected ResourceManager resourceManager;
        protected DeviceSettings transmitter;

        public MeasurementSettingsBase()
        {
            // Loaded once per instance and used by derived classes to look up localized error
            // texts such as errPafNotSet.
            resourceManager = Loader.getLanguageResource();
        }

        public Params FrequencyStep
        {
            get
            {
                if (frequencyStep == null)
                {
                    SettingsFactory factory = new SettingsFactory();
                    frequencyStep = factory.getFrequencyStepSettings();
                }
                return frequencyStep;
            }
            set { frequencyStep = value; }
        }

        public Params Limit
        {
            get
            {
                if (limit == null)
                {
                    SettingsFactory factory = new SettingsFactory();
                    limit = factory.getLimitParams();
                }
                return limit;
            }
            set { limit = value; }
        }

        public XmlElement MeasurementDistance
        {
            get
            {
                if (measurementDistance == null)
                {
                    SettingsFactory factory = new SettingsFactory();
                    measurementDistance = factory.getMeasurementDistanceSettings();
                }
                return measurementDistance;
            }
            set { measurementDistance = value; }
        }

        public DeviceSettings Transmitter
        {
            get
            {
                if (transmitter == null)
                {
                    SettingsFactory factory = new SettingsFactory();
                    transmitter = factory.getDummyTransmitterSettings();
                }
                return transmitter;
            }
            set { transmitter = value; }
        }

        public DeviceSettings Receiver
        {
            get
            {
                if (receiver == null)
                {
                    SettingsFactory factory = new SettingsFactory();
                    receiver = factory.getDummyReceiverSettings();
                }
                return receiver;
            }
            set { receiver = value; }
        }

        public bool Locked
        {
            get { return locked; }
            // Locks or unlocks every member first and only then raises UpdateUINotifier, so
            // handlers already see the new state; setting the same value again still notifies.
            set
            {
                LockFields(value);
                NotifyUIUpdate();
            }
        }

        public virtual XmlElement FrequencyRange
        {
            get
            {
                if (frequencyRange == null)
                {
                    SettingsFactory factory = new SettingsFactory();
                    frequencyRange = factory.getFrequencyRangeSettings();
                }
                return frequencyRange;
            }
            set { frequencyRange = value; }
        }

        public event UpdateUIEventHandler UpdateUINotifier;

        /// <summary>
        /// Stops at the first failure. The later checks rely on the range having passed CheckFR, so
        /// step 1 must stay first. After a failed table check the dialog opens, and false is
        /// returned whatever the dialog did, so an edited table is only validated on the next call.
        /// </summary>
        public virtual bool CheckSettings()
        {
            SettingsValidator validator = new SettingsValidator();

            // 1 check frequency range 
            if (!validator.CheckFR(FrequencyRange))
                return false;

            // Built once and shared by both device range checks.
            FrequencyRangeWrapper frw = new FrequencyRangeWrapper(FrequencyRange);

            // 2 check against transmitter and receiver if present
            if (!Transmitter.CheckFrequencyRange(frw))
                return false;
            if (!Receiver.CheckFrequencyRange(frw))
                return false;


            //3.1 Transmitter / Parameter table 
            if (!Transmitter.CheckParameterTable(FrequencyRange))
            {
                OpenParameterFileDialog(this.Transmitter);
                return false;
            }
            //3.2 Receiver / Parameter table 
            if (!Receiver.CheckParameterTable(FrequencyRange))
            {
                OpenParameterFileDialog(this.Receiver);
                return false;
            }


            //4.1 Frequency Step 
            if (!FrequencyStep.CheckParamsvsFR(FrequencyRange))
            {
                OpenParameterFileDialog(this.FrequencyStep);
                return false;
            }
            //4.2 Limit
            if (!Limit.CheckParamsvsFR(FrequencyRange))
            {
                OpenParameterFileDialog(this.Limit);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true with no dialog when there is nothing to edit. Otherwise it shows
        /// frmParameterFile modally; if the dialog ends with Settings set, they are copied into the
        /// device's existing Parameters object and true is returned. A null Settings returns false.
        /// </summary>
        protected bool OpenParameterFileDialog(DeviceSettings deviceSettings)
        {
            if (deviceSettings == null)
                return true; // none is used 

            var dlg = new frmParameterFile(deviceSettings);
            dlg.ShowDialog();
            if (dlg.Settings != null)
            {
                deviceSettings.Parameters.SetEqualTo(dlg.Settings);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same flow as the DeviceSettings overload, but copies the dialog result into the Params
        /// object itself.
        /// </summary>
        protected bool OpenParameterFileDialog(Params parameters)
        {
            if (parameters == null)
                return true; // none is used 

            var dlg = new frmParameterFile(parameters);
            dlg.ShowDialog();
            if (dlg.Settings != null)
            {
                parameters.SetEqualTo(dlg.Settings);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies references, not values, so both objects then share the same member instances;
        /// null fields stay null until a getter recreates a default. The locked flag and event
        /// subscribers are not copied.
        /// </summary>
        public void SetEqualTo(MeasurementSettingsBase source)
        {
            if (source != null)
            {
                this.frequencyStep = source.frequencyStep;
                this.limit = source.limit;
                this.measurementDistance = source.measurementDistance;
                this.transmitter = source.transmitter;
                this.receiver = source.receiver;
                this.frequencyRange = source.frequencyRange;
            }
        }

        /// <summary>
        /// Clones each non-null member; XmlElement.Clone copies the whole subtree. The result is a
        /// plain MeasurementSettingsBase with locked false and no subscribers. Derived classes hide
        /// this with new, so a call through a base-typed reference yields only this base copy.
        /// </summary>
        public object Clone()
        {
            var result = new MeasurementSettingsBase();

            result.frequencyStep = (frequencyStep == null) ? null : (Params)this.frequencyStep.Clone();
            result.limit = (limit == null) ? null : (Params)this.limit.Clone();
            result.frequencyRange = (frequencyRange == null) ? null : (XmlElement)this.frequencyRange.Clone();
            result.measurementDistance = (measurementDistance == null) ? null : (XmlElement)this.measurementDistance.Clone();
            result.transmitter = (transmitter == null) ? null : (DeviceSettings)this.transmitter.Clone();
            result.receiver = (receiver == null) ? null : (DeviceSettings)this.receiver.Clone(); 
            return result;
        }

        /// <summary>
        /// Goes through the properties, so any member still null is created from its factory
        /// default before being locked; the two XML groups get their locked attribute through
        /// SettingsGroupWrapper.
        /// </summary>
        public virtual void LockFields(bool value)
        {
            locked = value;
            new SettingsGroupWrapper(FrequencyRange).SetLockedAttribute(value);
            new SettingsGroupWrapper(MeasurementDistance).SetLockedAttribute(value);
            FrequencyStep.Locked = value;
            Transmitter.Locked = value;
            Receiver.Locked = value;
        }

        /// <summary>
        /// Passes this object to every subscriber; with none subscribed it does nothing.
        /// </summary>
        protected void NotifyUIUpdate()
        {
            if (UpdateUINotifier != null)
                UpdateUINotifier(this);
        }
    }
}
