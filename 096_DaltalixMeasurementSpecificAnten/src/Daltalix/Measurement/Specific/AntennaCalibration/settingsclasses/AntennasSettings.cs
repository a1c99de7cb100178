/*
 * Holds the XML settings elements for up to three antennas and the antenna definitions they are
 * resolved against. The first two elements are built on first read by SettingsFactory from the
 * definitions under the configured names. The third is only ever assigned from outside. The
 * definitions come from the constructor or, on first read, from a shared instance whose kind
 * follows AntennasWrapperType, so that type must be set before AntennasDefinitions is first read.
 * Locking marks the type and model parameters of each present antenna and then raises
 * UpdateUINotifier.
 */
using System;
using System.Text;
using System.Xml;

using Daltalix.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Settings.settingswrappers;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Specific.AntennaCalibration.antennas;
using System.Resources;
using System.Windows.Forms;

namespace Daltalix.Measurement.Specific.AntennaCalibration.settingsclasses
{
    public class AntennasSettings
    {
        /// <summary>
        /// Selects which GetInstance supplies the definitions when no wrapper was passed in.
        /// </summary>
        public enum ANTENAS_WRAPPER_TYPES
        {
            AntcalDefinitionsWrapper,
            AntcalDefinitionsWrapperAPC
        }

        public event UpdateUIEventHandler UpdateUINotifier;

        protected XmlElement a1settings;
        protected XmlElement a2settings;
        protected XmlElement a3settings;

        protected string A1Name;
        protected string A2Name;
        protected string A3Name;

        protected bool locked;

        /// <summary>
        /// Null until a constructor receives a wrapper or AntennasDefinitions is first read; from
        /// then on the same object is returned.
        /// </summary>
        protected AntcalDefinitionsWrapper antennasDefinitions;

        /// <summary>
        /// Left at its default, the first member, unless a wrapper is passed or the property is
        /// set, so lazy loading then uses AntcalDefinitionsWrapper.GetInstance.
        /// </summary>
        protected ANTENAS_WRAPPER_TYPES awp;

        public AntennasSettings()
            : this("A1", "A2", "A3")
        {
        }

        public AntennasSettings(string A1Name, string A2Name, string A3Name)
        {
            this.A1Name = A1Name;
            this.A2Name = A2Name;
            this.A3Name = A3Name;
        }

        public AntennasSettings(AntcalDefinitionsWrapper wrapper)
            : this(wrapper, "A1", "A2", "A3")
        { 
        }

        /// <summary>
        /// A null wrapper leaves both the definitions and awp untouched, so they are resolved later
        /// by the AntennasDefinitions getter.
        /// </summary>
        public AntennasSettings(AntcalDefinitionsWrapper wrapper, string A1Name, string A2Name, string A3Name)
        {
            if (wrapper != null)
            {
                this.antennasDefinitions = wrapper;

                // The is test also matches any subclass of AntcalDefinitionsWrapperAPC, which is
                // recorded as the APC kind.
                if (wrapper is AntcalDefinitionsWrapperAPC)
                {
                    this.awp = ANTENAS_WRAPPER_TYPES.AntcalDefinitionsWrapperAPC;
                }
                else
                {
                    this.awp = ANTENAS_WRAPPER_TYPES.AntcalDefinitionsWrapper;
                }
            }

            this.A1Name = A1Name;
            this.A2Name = A2Name;
            this.A3Name = A3Name;
        }

        public ANTENAS_WRAPPER_TYPES AntennasWrapperType
        {
            get { return awp; }
            set { awp = value; }
        }

        public XmlElement A1settings
        {
            get
            {
                // Built only once; assigning null makes the next read rebuild it. Reading this
                // also forces AntennasDefinitions to load.
                if (a1settings == null)
                {
                    SettingsFactory sf = new SettingsFactory();
                    a1settings = sf.getAntennaSettings(AntennasDefinitions, A1Name);
                }
                return a1settings;
            }
            set
            {
                a1settings = value;
            }
        }

        public XmlElement A2settings
        {
            get
            {
                if (a2settings == null)
                {
                    SettingsFactory sf = new SettingsFactory();
                    a2settings = sf.getAntennaSettings(AntennasDefinitions, A2Name);
                }
                return a2settings;
            }
            set
            {
                a2settings = value;
            }
        }

        /// <summary>
        /// Unlike A1settings and A2settings, nothing is created here: it stays null until set, so
        /// AF3UncertainityForm returns null and LockFields skips the third antenna.
        /// </summary>
        public virtual XmlElement A3settings
        {
            get { return a3settings; }
            set { a3settings = value; }
        }

        public virtual ShowFormHolder AF1UncertainityForm
        {
            get { return createUncertaintiesFormHolder(A1settings, AntennasDefinitions); }
        }

        public virtual ShowFormHolder AF2UncertainityForm
        {
            get { return createUncertaintiesFormHolder(A2settings, AntennasDefinitions); }
        }

        public virtual ShowFormHolder AF3UncertainityForm
        {
            get { return createUncertaintiesFormHolder(A3settings, AntennasDefinitions); }
        }

        /// <summary>
        /// Returns null when either argument is null; otherwise it finds the antenna by the type
        /// and model values stored in the settings element.
        /// </summary>
        public static ShowFormHolder createUncertaintiesFormHolder(XmlElement antennaSettings, AntcalDefinitionsWrapper antennasDefinitions)
        {
            if (antennaSettings == null)
                return null;

            if (antennasDefinitions != null)
            {
                AntennaSettingsWrapper aw = new AntennaSettingsWrapper(antennaSettings);

                Antenna a = antennasDefinitions.GetAntenna((String)aw.TypeParameter.Value, (String)aw.ModelParameter.Value);

                ResourceManager mgr = Loader.getLanguageResource();

                // For an element named A1, the title reads "A1 - " plus the localized Uncertainty
                // text, " - " and the definitions version.
                String name = antennaSettings.Name + " - " + mgr.GetString("Uncertainty") + " - " + antennasDefinitions.Version;

                // A non-empty uncertainty bundle takes precedence; otherwise the form gets the
                // separate AF, balun and VSWR uncertainties.
                if (a.UncertaintyBundle.Count > 0)
                {
                    return new ShowFormHolder(new frmUncertainty(name, a.UncertaintyBundle), "uncertainity");
                }
                else
                {
                    return new ShowFormHolder(new frmUncertainty(name, a.UncertaintyAF, a.UncertaintyBalun, a.UncertaintyVSWR), "uncertainity");
                }
            }

            return null;
        }

        public bool Locked
        {
            get { return locked; }
            // The backing field is set inside LockFields. The notifier fires after every
            // assignment, even when the value is unchanged.
            set
            { 
                LockFields(value);
                if (UpdateUINotifier != null)
                {
                    UpdateUINotifier(this);
                }
            }
        }

        public AntcalDefinitionsWrapper AntennasDefinitions
        {
            get 
            {
                if (antennasDefinitions == null)
                {
                    if (awp == ANTENAS_WRAPPER_TYPES.AntcalDefinitionsWrapperAPC)
                    {
                        antennasDefinitions = AntcalDefinitionsWrapperAPC.GetInstance();
                    }
                    else
                    {
                        antennasDefinitions = AntcalDefinitionsWrapper.GetInstance();
                    }

                }

                return antennasDefinitions;
            }
        }

        /// <summary>
        /// Reading A1settings and A2settings here builds those elements if they are still missing,
        /// which can also load the definitions.
        /// </summary>
        public void LockFields(bool value)
        {
            this.locked = value;

            AntennaSettingsWrapper aw1 = new AntennaSettingsWrapper(A1settings);
            aw1.TypeParameter.Locked = value;
            aw1.ModelParameter.Locked = value;

            AntennaSettingsWrapper aw2 = new AntennaSettingsWrapper(A2settings);
            aw2.TypeParameter.Locked = value;
            aw2.ModelParameter.Locked = value;

            if (A3settings != null)
            {
                AntennaSettingsWrapper aw = new AntennaSettingsWrapper(A3settings);
                aw.TypeParameter.Locked = value;
                aw.ModelParameter.Locked = value;
            }
        }
    }
}
