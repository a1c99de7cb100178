/*
 * Holds the height, frequency step and frequency range settings of a measurement, each built on
 * first read by a new SettingsFactory unless it was set beforehand. Locking goes through
 * LockFields, which stores the flag and passes it to both frequency settings, and the Locked
 * setter then raises UpdateUINotifier. CheckSettings validates the range first and then checks the
 * step against it, opening a parameter dialog when they disagree. Each instance also registers an
 * assembly resolve handler on the current AppDomain.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Gui;

namespace Daltalix.Measurement.Specific.AntennaCalibration.settingsclasses
{
    public class BaseMeasurementSettings : CloneableObject
    {
        private XmlElement   elementHeight;										// XmlElement for Height Object
		/// <summary>
		/// A null backing field is filled from the factory on the next read, so assigning null
		/// resets the value to the factory default.
		/// </summary>
		public  XmlElement   Height{
            get { 
	            if(elementHeight ==null){
                	SettingsFactory factory = new SettingsFactory();
                	elementHeight = (XmlElement)factory.getHeightSettings();
            	}
	            return elementHeight;
            }
            set{elementHeight = value;}
        }

        private Params 		 frequencyStep;						    					// Params object of Frequency Step
		public  Params 		 FrequencyStep{
            get { 
            	if (frequencyStep == null){
                	SettingsFactory factoryf = new SettingsFactory();
                	frequencyStep = (Params)factoryf.getFrequencyStepSettings();
            	}
                return frequencyStep;     
            }
            set{frequencyStep = value;}
        }

        private XmlElement  elementFrequencyRange;								    	// XmlElement for FrequencyRanges
        public  XmlElement  FrequencyRange{
            get { 
                if (elementFrequencyRange==null){
                    SettingsFactory factoryfr = new SettingsFactory();
                    elementFrequencyRange = (XmlElement)factoryfr.getFrequencyRangeSettings();
                }
                return elementFrequencyRange; 
            }
            set{elementFrequencyRange = value;}
        }
        
        private bool lockedSettings;																// Lock Paramter of Settings
        public bool Locked{
            get { return this.lockedSettings; }
            // LockFields stores the flag, and subscribers are notified only after both frequency
            // settings have been locked or unlocked.
            set {
                //lock settings
                LockFields(value);
                //fire update ui event
                if (UpdateUINotifier != null)
	                UpdateUINotifier(this);
            }
        }

        public event UpdateUIEventHandler UpdateUINotifier; // event member to notify objects that something changed 

        public bool CheckSettings ()																// check all parameters of settings
        {
            SettingsValidator sv = new SettingsValidator();
            if (sv.CheckFR(this.FrequencyRange)){
                // If the step does not fit the range, the dialog may replace the step, but the
                // method still returns false. It returns true only when both checks pass.
                if (!this.FrequencyStep.CheckParamsvsFR(this.FrequencyRange)){
                    loadParams(this.FrequencyStep);
                }
                else {
                    return true;
                }
            }
            return false;
        }

        //loads settings from file
        private static bool loadParams(object obj)
        {
            // A null object counts as success and shows no dialog. A dialog that leaves Settings
            // null yields false and leaves the object unchanged.
            if (null == obj)
            {
                return true;
            }
            frmParameterFile frmf = new frmParameterFile((Params)obj);
            frmf.ShowDialog();
            if (frmf.Settings != null)
            {
                ((Params)obj).SetEqualTo (frmf.Settings);
                return true;
            }
            return false;
        }
        public void LockFields(bool value)
        {
            bool locked = value;
            this.lockedSettings = locked;
            // Reading these properties here creates factory defaults if none were set yet.
            new SettingsGroupWrapper(this.FrequencyRange).SetLockedAttribute(locked);
            this.FrequencyStep.Locked = locked;
        }

        public BaseMeasurementSettings()
        {
            HandlerAssemblyResolveHandler a = new HandlerAssemblyResolveHandler();
            AppDomain appDomain = AppDomain.CurrentDomain;
            // Every new instance adds another subscription to this process-wide event.
            appDomain.AssemblyResolve += new System.ResolveEventHandler(a.assemblyResolve);

        }
    }
}
