/*
 * Holds one device's settings: its type, name, an XML description wrapped in a
 * DeviceDescriptionWrapper, and a Params parameter table. It checks a requested frequency range
 * and the parameter table against limits taken from that description. Setting Locked writes the
 * flag into the description XML and the parameters, then raises UpdateUINotifier. Clone
 * deep-copies the description element and the parameters, while SetEqualTo shares the source's
 * Params instance.
 */
using System;
using System.Xml;
using Daltalix.Common;
using Daltalix.Plugins;
using System.Collections.Generic;
using System.Resources;

namespace Daltalix.Measurement.Settings
{

    public partial class DeviceSettings
    {
        /// <summary>
        /// Backing delegate for the UpdateUINotifier event; the Locked setter invokes it with this
        /// instance once the lock state has been stored.
        /// </summary>
        private UpdateUIEventHandler _updateUINotifier;
        private string type;
        private string name;
        /// <summary>
        /// Null when no description is set, in which case CheckFrequencyRange accepts any range.
        /// </summary>
        private DeviceDescriptionWrapper descriptionWrapper;
        private Params parameters;
        private bool locked;
        
        protected System.Resources.ResourceManager resourceManager;

        public event UpdateUIEventHandler UpdateUINotifier
        {
            add { _updateUINotifier = (UpdateUIEventHandler)System.Delegate.Combine(_updateUINotifier, value); }
            remove { _updateUINotifier = (UpdateUIEventHandler)System.Delegate.Remove(_updateUINotifier, value); }
        }

        public DeviceSettings()
        {
            resourceManager = Loader.getLanguageResource();
        }

        /// <summary>
        /// Converts the description's FrequencyRange Min and Max to MHz and compares them directly
        /// with fr.Start and fr.Stop. Example: limits of 100 and 6000 MHz with fr from 50 to 1000
        /// fail because 50 &lt; 100, so an error message is shown and false is returned. Returns
        /// true if there is no description or no FrequencyRange parameter.
        /// </summary>
        public bool CheckFrequencyRange(FrequencyRangeWrapper fr)
        {
            SettingsParameterWrapper parameterRange = descriptionWrapper != null ? (SettingsParameterWrapper)descriptionWrapper.GetParameter("FrequencyRange") : null;
            Double rangeStart;
            Double rangeStop;
            if (parameterRange != null)
            {
                UnitConversion converter = new UnitConversion();
                rangeStart = converter.GetMHzValue(parameterRange.Min.ToString());
                rangeStop = converter.GetMHzValue(parameterRange.Max.ToString());
                if ((fr.Start < rangeStart) || (fr.Stop > rangeStop))
                {                    
                    Messages.Error(String.Format(resourceManager.GetString("errFRDevice"), Name, fr.Start + "MHz", fr.Stop + "MHz"));
                    return false;
                }
                else
                    return true;
            }
            else
                return true;
        }

        public bool CheckParameterTable(XmlElement frequencyRange)
        {
            // An empty parameter list passes without checks. Parameters must be set before
            // calling, since it is dereferenced here. && skips the consistency check when the
            // frequency-range check fails.
            if (Parameters.GetListOfParameters(descriptionWrapper).Count <= 0)
                return true;
            else
                return Parameters.CheckParamsvsFR(frequencyRange) && Parameters.CheckParameterTableConsistency(Description);
        }

        public Boolean Locked
        {
            // Stores the state first, so notified handlers read the new value. Handlers are
            // notified even when the value is unchanged.
            set 
            {
                UpdateXML(value);
                if (_updateUINotifier != null)
                    _updateUINotifier(this);
            }
            get { return this.locked; }
        }

        private void UpdateXML(Boolean v)
        {
            this.locked = v;
            if (this.descriptionWrapper != null)
            {
                descriptionWrapper.SetLockedAttribute(v);
                // The ForceInit parameter's Locked flag is set to false whichever value v has.
                SettingsParameterWrapper parameter = (SettingsParameterWrapper)descriptionWrapper.GetParameter("ForceInit");
                if (parameter != null)
                    parameter.Locked = false;
            }
            if (parameters != null)
                parameters.Locked = v;
        }

        /// <summary>
        /// Sets properties of this device setting equal to the setting of source.
        /// </summary>
        /// <param name="source">Source device setting</param>
        public virtual void SetEqualTo(DeviceSettings source)
        {
            // A null source leaves this instance unchanged.
            if (source == null) return;
            this.Type = source.Type;
            this.Name = source.Name;
            this.Description = source.Description;
            // Assigns the same Params reference as the source, so later edits to either affect
            // both, unlike Clone which copies the parameters.
            this.parameters = source.Parameters;

        }

        public object Clone()
        {
            DeviceSettings myClone;
            // The description element is cloned, so XML edits on the copy do not reach this
            // instance.
            if (this.descriptionWrapper != null)
                myClone = new DeviceSettings(this.Type, this.Name, (XmlElement)this.descriptionWrapper.WrappedElement.Clone());
            else
                myClone = new DeviceSettings(this.Type, this.Name, null);
            if (this.parameters != null)
                myClone.parameters = (Params)this.parameters.Clone();
            else
                myClone.parameters = null;
            return myClone;
        }

        public String Type
        {
            set { type = value; }
            get { return type; }
        }

        public String Name
        {
            set { name = value; }
            get { return name; }
        }

        public XmlElement Description
        {
            set
            {
                // A non-null element gets a new wrapper, and null clears the description. The
                // getter returns the wrapped element.
                if (value != null)
                {
                    descriptionWrapper = new DeviceDescriptionWrapper(value);
                }
                else
                    descriptionWrapper = null;
            }
            get 
            {
                if (descriptionWrapper != null)
                    return (XmlElement)this.descriptionWrapper.WrappedElement;
                else
                    return null;
            }
        }

        public DeviceDescriptionWrapper DescriptionWrapper
        {
            get { return this.descriptionWrapper; }
        }

        public Params Parameters
        {
            set { parameters = value; }
            get { return parameters; }
        }
    }
}
