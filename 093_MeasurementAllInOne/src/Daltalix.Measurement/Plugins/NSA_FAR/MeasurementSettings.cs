/*
 * Holds the settings of this NSA/FAR measurement plugin on top of the shared MeasurementSettingsPA
 * state. Factor plugins and XML settings groups are created on first read through SettingsFactory,
 * so a getter never returns null as long as the factory supplies a value. The "Standard" parameter
 * of ScanNorm drives the logic: it picks which receive antenna group is exposed and which factor
 * files CheckFactorFiles validates against FrequencyRange. Failed checks can open an import dialog
 * for the offending file. SynchnorizeWithSiteReferenceFactor pulls the distance, and once also the
 * frequency range, from a factor plugin, while Clone and SetEqualTo copy the whole state, deeply
 * and by reference respectively.
 */
using System;
using System.Linq;
using System.Xml;
using System.Windows.Forms;

using Daltalix.Plugins;
using Daltalix.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Base;

namespace Daltalix.Measurement.Plugins.NSA_FAR
{
    public class MeasurementSettings : MeasurementSettingsPA
    {
        /// <summary>
        /// Receive antenna group used for every standard that is not one of the CISPR variants;
        /// kept apart from raXmlNodeCISPR so that switching the standard back and forth keeps both
        /// groups.
        /// </summary>
        private XmlElement raXmlNodeARC;
        private XmlElement raXmlNodeCISPR;
        private GenericPlugin rafPlugin;
        private XmlElement scanNormCISPRxmlElement;
        /// <summary>
        /// Becomes true after the first successful synchronization, so later calls update only the
        /// distance and leave a frequency range the user may have edited.
        /// </summary>
        private bool frequencyRangeSynchronized;
        private XmlElement taXmlNode;
        private GenericPlugin tafPlugin;

        /// <summary>
        /// Transmit antenna factor file
        /// </summary>
        public GenericPlugin TransmitAntennaFactor
        {
            set
            {

                // Assigning null makes the next get create a fresh default through
                // SettingsFactory.
                tafPlugin = value;
            }
            get
            {
                if (tafPlugin == null)
                {
                    SettingsFactory sf = new SettingsFactory();
                    tafPlugin = sf.getTransmitAntennaFactorSettings();
                }
                return tafPlugin;

            }
        }

        /// <summary>
        /// Receive antenna factor file
        /// </summary>
        public GenericPlugin ReceiveAntennaFactor
        {
            set
            {

                rafPlugin = value;
            }
            get
            {
                if (rafPlugin == null)
                {
                    SettingsFactory sf = new SettingsFactory();
                    rafPlugin = sf.getReceiveAntennaFactorSettings();
                }
                return rafPlugin;

            }
        }

        /// <summary>
        /// Site Reference Free Space Factor
        /// </summary>
        public GenericPlugin SiteReferenceFreeSpaceFactor
        {
            set
            {
                d2afPlugin = value;
            }
            get
            {
                if (d2afPlugin == null)
                {
                    SettingsFactory sf = new SettingsFactory();
                    // The factory result is cast, so a value of another type fails here on first
                    // read rather than later.
                    d2afPlugin = (GenericPlugin)sf.SiteReferenceFreeSpaceFactorSettings();
                }
                return d2afPlugin;
            }
        }


        /// <summary>
        /// Backing field of SiteReferenceFreeSpaceFactor, created lazily like the other factor
        /// plugins.
        /// </summary>
        private GenericPlugin d2afPlugin;

        /// <summary>
        /// Transmit Antenna Normalisation
        /// </summary>
        public XmlElement TransmitAntenna
        {
            set
            {
                taXmlNode = value;
            }
            get
            {
                if (taXmlNode == null)
                {
                    SettingsFactory sf = new SettingsFactory();
                    // Lazy default, so LockFields and Clone may see null until the first read
                    // through the property.
                    taXmlNode = sf.getTransmittAntennaSettings();
                }
                return taXmlNode;
            }
        }

        /// <summary>
        /// Receive antenna normalisation
        /// </summary>
        public XmlElement ScanNorm
        {
            set
            {
                scanNormCISPRxmlElement = value;
            }
            get
            {
                if (scanNormCISPRxmlElement == null)
                {
                    SettingsFactory sf = new SettingsFactory();
                    // Every read of the standard goes through this property, so reading it also
                    // creates the scan normalisation group if none is set yet.
                    scanNormCISPRxmlElement = sf.getScanNormSettings();
                }
                return scanNormCISPRxmlElement;
            }
        }


        /// <summary>
        /// Read-only and chosen on each access. Both CISPR 16-1-4 NSA and Site Reference standards
        /// share raXmlNodeCISPR, and any other value, such as "ARC Transmission Loss Method", gets
        /// raXmlNodeARC. Changing the standard therefore changes which object callers receive.
        /// </summary>
        public XmlElement ReceiveAntenna
        {
            get
            {
                if (new SettingsGroupWrapper(ScanNorm).GetParameter("Standard").Value.ToString() == "CISPR 16-1-4 (NSA method)" || new SettingsGroupWrapper(ScanNorm).GetParameter("Standard").Value.ToString() == "CISPR 16-1-4 ed.2-2007 (NSA method)")
                {
                    if (raXmlNodeCISPR == null)
                    {
                        SettingsFactory sf = new SettingsFactory();
                        raXmlNodeCISPR = sf.getReceiveAntennaCISPRSettings();
                    }
                    return raXmlNodeCISPR;
                }
                else if (new SettingsGroupWrapper(ScanNorm).GetParameter("Standard").Value.ToString() == "CISPR 16-1-4 (Site Reference)" || new SettingsGroupWrapper(ScanNorm).GetParameter("Standard").Value.ToString() == "CISPR 16-1-4 ed.2-2007 (Site Reference)")
                {
                    if (raXmlNodeCISPR == null)
                    {
                        SettingsFactory sf = new SettingsFactory();
                        raXmlNodeCISPR = sf.getReceiveAntennaCISPRSettings();
                    }
                    return raXmlNodeCISPR;
                }
                else
                {
                    if (raXmlNodeARC == null)
                    {
                        SettingsFactory sf = new SettingsFactory();
                        raXmlNodeARC = sf.getReceiveAntennaARCSettings();
                    }
                    return raXmlNodeARC;
                }
            }
        }

        /// <summary>
        /// Check settings
        /// </summary>
        /// <returns></returns>
        public override bool CheckSettings()
        {
            // The base checks run first and short-circuit, so factor files are only checked, and
            // dialogs only opened, when the shared settings are valid.
            if (!base.CheckSettings())
                return false;
            SettingsValidator sv;

            sv = new SettingsValidator();

            // Passes openDialog as true, so a plain settings check can show an import dialog to
            // the user.
            return CheckFactorFiles(true, sv);
        }

        /// <summary>Checks the factor files and opens dialogs for importing them</summary>
        /// <param name="openDialog">Whether an import dialog is opened for a missing or unsuitable factor file</param>
        /// <returns></returns>
        public bool CheckFactorFiles(bool openDialog)
        {
            // A new SettingsValidator is created in the two-argument overload when null is passed
            // here.
            return CheckFactorFiles(openDialog, null);
        }

        /// <summary>Checks the factor files against the frequency range and opens the dialog for importing a factor file that does not fit</summary>
        /// <param name="openDialog">Whether an import dialog is opened for a missing or unsuitable factor file</param>
        /// <param name="sv">SettingsValidator instance</param>
        /// <returns></returns>
        public bool CheckFactorFiles(bool openDialog, SettingsValidator sv)
        {
            bool checkTransmitFactor = false;
            bool checkReceiveFactor = false;

            if (sv == null)
                sv = new SettingsValidator();

            // Read once into a local here, unlike ReceiveAntenna, which re-reads it per
            // comparison.
            string standard = new SettingsGroupWrapper(ScanNorm).GetParameter("Standard").Value.ToString();

            if (standard == "CISPR 16-1-4 (NSA method)" || standard == "CISPR 16-1-4 ed.2-2007 (NSA method)")
            {
                checkTransmitFactor = true;
                checkReceiveFactor = true;

                // In advanced mode a factor plugin whose custom name is "None" is taken as
                // deliberately left out. For example, with an NSA standard and the transmit factor
                // named "None", only the receive factor is checked.
                if (frmNSA_FAR.AdvancedMode)
                {
                    if (TransmitAntennaFactor.getCustomName() == "None")
                        checkTransmitFactor = false;

                    if (ReceiveAntennaFactor.getCustomName() == "None")
                        checkReceiveFactor = false;
                }
            }

            // Transmit antenna factor
            if (checkTransmitFactor && sv.CheckMeasurementDataVsFR(
                TransmitAntennaFactor,
                FrequencyRange,
                "errTafNotSet",
                "errFRvsTaf") == false)
            {
                // The method still returns false after the dialog, so a caller must check again to
                // see whether the imported file now fits.
                if (openDialog)
                    OpenFactorsFileDialog(TransmitAntennaFactor, null, new Daltalix.Measurement.Settings.MeasurementImporter(new AFParser()));
                return false;
            }

            // Receive antenna factor
            if (checkReceiveFactor && sv.CheckMeasurementDataVsFR(
                ReceiveAntennaFactor,
                FrequencyRange,
                "errRafNotSet",
                "errFRvsRaf") == false)
            {
                if (openDialog)
                    OpenFactorsFileDialog(ReceiveAntennaFactor, null, new Daltalix.Measurement.Settings.MeasurementImporter(new AFParser()));
                return false;
            }

            // The ARC method is listed here together with both Site Reference variants, so for
            // these standards only the free space factor is validated and the two antenna factor
            // checks above are skipped.
            if (standard == "CISPR 16-1-4 (Site Reference)" || standard == "CISPR 16-1-4 ed.2-2007 (Site Reference)" || standard == "ARC Transmission Loss Method")
            {
                if (sv.CheckMeasurementDataVsFR(
                    SiteReferenceFreeSpaceFactor,
                    FrequencyRange,
                    "errSiteReferenceNotSet",
                    "errFRvsSiteReference") == false)
                {
                    if (openDialog)
                    {
                        OpenFactorsFileDialog(SiteReferenceFreeSpaceFactor, null, new Daltalix.Measurement.Settings.MeasurementImporter(new AFParser()));
                    }
                    return false;
                }
            }

            // Also reached for any standard matching none of the listed strings, in which case no
            // factor file is checked at all.
            return true;
        }

        /// <summary>
        /// Takes the measurement distance, and the first time also the frequency range,
        /// from the measurement description of the given factor plugin
        /// </summary>
        /// <param name="dafPlugin"></param>
        /// <returns></returns>
        public bool SynchnorizeWithSiteReferenceFactor(GenericPlugin dafPlugin)
        {
            if (dafPlugin == null)
                return false;

            // The cast assumes the measurement info is an XmlElement; otherwise it throws here,
            // outside the try block.
            XmlElement measurementNode = (XmlElement)dafPlugin.getMeasurementInfo();

            SettingsParsers parser = new SettingsParsers();

            XmlElement freqRange = null;

            try
            {
                if (!frequencyRangeSynchronized)
                {
                    // If this parse succeeds but the distance parse below throws, FrequencyRange
                    // is already replaced while the flag stays false, so the next call parses the
                    // frequency range again.
                    freqRange = parser.ParseFrequencyRangeFromMeasurementDescription(measurementNode);
                    this.FrequencyRange = freqRange;
                }

                XmlElement distance = parser.ParseDistanceFromMeasurementDescription(measurementNode);
                this.MeasurementDistance = distance;
                // Set only after both assignments succeed.
                frequencyRangeSynchronized = true;
            }
            catch (Exception ex)
            {
                Log.Error("SynchnorizeDAFSettings error", ex);
                Messages.Error(ex.Message);
                // The UI is notified only on success, so after a failure any change already
                // assigned above is not announced.
                return false;
            }
            this.NotifyUIUpdate();
            return true;
        }

        /// <summary>
        /// Clones another instance of MeasurementSettings which is exact copy
        /// of the current instance
        /// </summary>
        /// <returns>Returns another MeasurementSettings instance</returns>
        public object Clone()
        {
            // Base fields are copied from a clone of the base part, then each local field is
            // cloned separately, so the copy shares no XML element or plugin with this instance. A
            // null field stays null and is filled lazily with a fresh default on first read.
            MeasurementSettings meas = new MeasurementSettings();
            meas.SetEqualTo((MeasurementSettingsPA)base.Clone());

            if (d2afPlugin != null)
                meas.d2afPlugin = (GenericPlugin)d2afPlugin.Clone();
            else
                meas.d2afPlugin = null;

            if (tafPlugin != null)
                meas.tafPlugin = (GenericPlugin)tafPlugin.Clone();
            else
                meas.tafPlugin = null;

            if (rafPlugin != null)
                meas.rafPlugin = (GenericPlugin)rafPlugin.Clone();
            else
                meas.rafPlugin = null;

            if (taXmlNode != null)
                meas.taXmlNode = (XmlElement)taXmlNode.Clone();
            else
                meas.taXmlNode = null;

            if (raXmlNodeCISPR != null)
                meas.raXmlNodeCISPR = (XmlElement)raXmlNodeCISPR.Clone();
            else
                meas.raXmlNodeCISPR = null;

            if (raXmlNodeARC != null)
                meas.raXmlNodeARC = (XmlElement)raXmlNodeARC.Clone();
            else
                meas.raXmlNodeARC = null;

            if (scanNormCISPRxmlElement != null)
                meas.scanNormCISPRxmlElement = (XmlElement)scanNormCISPRxmlElement.Clone();
            else
                meas.scanNormCISPRxmlElement = null;

            return meas;
        }

        /// <summary>
        /// Copies all attributes from source to the current instance
        /// </summary>
        /// <param name="source"></param>
        public void SetEqualTo(MeasurementSettings source)
        {
            if (source != null)
            {
                // Unlike Clone, the fields below are copied by reference, so both instances
                // afterwards share and can modify the same XML groups and plugins. A null source
                // leaves this instance unchanged.
                this.SetEqualTo((MeasurementSettingsPA)source);

                this.taXmlNode = source.taXmlNode;
                this.raXmlNodeCISPR = source.raXmlNodeCISPR;
                this.scanNormCISPRxmlElement = source.scanNormCISPRxmlElement;
                this.raXmlNodeARC = source.raXmlNodeARC;

                // factor plugins
                this.tafPlugin = source.tafPlugin;
                this.rafPlugin = source.rafPlugin;
                this.d2afPlugin = source.d2afPlugin;
            }
        }


        /// <summary>
        /// Locks or unlocks the measurement settings,
        /// including TransmitAntenna and ReceiveAntenna.
        /// </summary>
        /// <param name="value"></param>
        public override void LockFields(bool value)
        {
            // The base fields are locked first. Reading TransmitAntenna and ReceiveAntenna may
            // create default groups, and only the receive group matching the current standard is
            // locked, so the other stored group keeps its old state.
            base.LockFields(value);

            new SettingsGroupWrapper(TransmitAntenna).SetLockedAttribute(value);
            new SettingsGroupWrapper(ReceiveAntenna).SetLockedAttribute(value);


        }
    }
}
