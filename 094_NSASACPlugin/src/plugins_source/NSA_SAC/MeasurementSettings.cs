/*
 * Holds the settings for an NSA/SAC site measurement: factor-file plugins and XML setting groups
 * for the antennas and the scan norm, all built on first read. CheckSettings runs the base check,
 * rejects a mast named "[None]", clamps the receive antenna height range to the mast's limits, and
 * then has CheckFactorFiles verify every factor file the chosen standard needs. When a file is
 * missing or does not cover the frequency range, an import dialog opens for it. For the dual
 * antenna file, that dialog is given SynchnorizeWithDAF, which copies settings from the imported
 * file into this object. Clone gives the copy its own clones of the backing fields, while
 * SetEqualTo shares them by reference.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Daltalix.Common;
using Daltalix.Plugins;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Base;
using Daltalix.Measurement.Report;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Gui;
using System.Resources;

namespace Daltalix.Measurement.Plugins.NSA_SAC
{
    public class MeasurementSettings : MeasurementSettingsMast
    {
        /// <summary>
        /// Backing fields stay null until their property is first read or assigned.
        /// </summary>
        private GenericPlugin dualAntennaPlugin = null;
        private GenericPlugin transmitAntennaPlugin = null;
        private GenericPlugin receiveAntennaPlugin = null;
        private GenericPlugin gscfPlugin = null;
        private GenericPlugin siteReferencePlugin = null;

        private XmlElement transmitAntenna = null;
        private XmlElement receiveAntenna = null;
        private XmlElement scanNorm = null;
        /// <summary>
        /// Set to true once a DAF synchronization has copied values into these settings.
        /// </summary>
        private bool anyFieldChanged = false;

        /// <summary>
        /// Each getter fills a null field from a new SettingsFactory and keeps the result, so later
        /// reads return the same object. Assigning null makes the next read build a fresh default.
        /// </summary>
        public GenericPlugin DualAntennaFactor { set { dualAntennaPlugin = value; } get { if (dualAntennaPlugin == null) { SettingsFactory sf = new SettingsFactory(); dualAntennaPlugin = (GenericPlugin)sf.getDualAntennaSettings(); } return dualAntennaPlugin; } }
        public GenericPlugin TransmitAntennaFactor { set { transmitAntennaPlugin = value; } get { if (transmitAntennaPlugin == null) { SettingsFactory sf = new SettingsFactory(); transmitAntennaPlugin = (GenericPlugin)sf.getTransmitAntennaFactorSettings(); } return transmitAntennaPlugin; } }
        public GenericPlugin ReceiveAntennaFactor { set { receiveAntennaPlugin = value; } get { if (receiveAntennaPlugin == null) { SettingsFactory sf = new SettingsFactory(); receiveAntennaPlugin = (GenericPlugin)sf.getReceiveAntennaFactorSettings(); } return receiveAntennaPlugin; } }
        public GenericPlugin GSCFactor { set { gscfPlugin = value; } get { if (gscfPlugin == null) { SettingsFactory sf = new SettingsFactory(); gscfPlugin = (GenericPlugin)sf.getGSCFSettings(); } return gscfPlugin; } }
        public GenericPlugin SiteReferenceFactor { set { siteReferencePlugin = value; } get { if (siteReferencePlugin == null) { SettingsFactory sf = new SettingsFactory(); siteReferencePlugin = (GenericPlugin)sf.getSiteReferenceFactorSettings(); } return siteReferencePlugin; } }
        public XmlElement TransmitAntenna { set { transmitAntenna = value; } get { if (transmitAntenna == null) { SettingsFactory sf = new SettingsFactory(); transmitAntenna = (XmlElement)sf.getTransmittAntennaSettings(); } return transmitAntenna; } }
        /// <summary>
        /// Only this lazy default path appends the Theory child. An element assigned through the
        /// setter is stored as given, without one.
        /// </summary>
        public XmlElement ReceiveAntenna { set { receiveAntenna = value; } get { if (receiveAntenna == null) { SettingsFactory sf = new SettingsFactory(); receiveAntenna = AddTheory((XmlElement)sf.getReceiveAntennaSettings()); } return receiveAntenna; } }
        public XmlElement ScanNorm { set { scanNorm = value; } get { if (scanNorm == null) { SettingsFactory sf = new SettingsFactory(); scanNorm = (XmlElement)sf.getScanNormSettings(); } return scanNorm; } }

        /// <summary>
        /// Adds the receive antenna's Theory parameter: the theoretical NSA is computed for the standard receive heights
        /// (1 m to 4 m) or for the actual scan heights.
        /// </summary>
        private static XmlElement AddTheory(XmlElement receiveAntenna)
        {
            // The fragment comes from the element's own OwnerDocument so it can be appended to
            // that element. The Value node starts on THEORY_STANDARD.
            XmlDocumentFragment theory = receiveAntenna.OwnerDocument.CreateDocumentFragment();
            theory.InnerXml = "<" + Constants.THEORY + "><Values customval='false'><Val>" + Constants.THEORY_STANDARD + "</Val><Val>"
                + Constants.THEORY_ACTUALHEIGHTS + "</Val></Values><Value>" + Constants.THEORY_STANDARD + "</Value></" + Constants.THEORY + ">";
            receiveAntenna.AppendChild(theory);
            return receiveAntenna;
        }

        /// <summary>
        /// Returns true only when the base check passes, the mast is not "[None]" and every
        /// required factor file passes. VerifyRange may narrow the receive antenna's Min and Max
        /// before the factor files are checked.
        /// </summary>
        public bool CheckSettings()
        {
            if (!base.CheckSettings())
                return false;

            // Created here and handed to CheckFactorFiles, so one validator serves all the factor
            // checks of this call.
            SettingsValidator sv = new SettingsValidator();

            if (Mast.Name != "[None]")
            {
                VerifyRange();
                return CheckFactorFiles(true, sv);
            }
            else
                Daltalix.Common.Messages.Info(Daltalix.Common.Utility.LocalizeString("NoneMastNotAllowed", resourceManager));

            return false;
        }

        /// <summary>
        /// Clamps the receive scan range to the mast's LowerHeight and UpperHeight. For example, a
        /// scan from 0.5 to 4 on a mast rated 1 to 4 shows the warning, and Min becomes Max(0.5, 1)
        /// = 1 while Max stays Min(4, 4) = 4. If the mast lacks either parameter, nothing is
        /// changed.
        /// </summary>
        private void VerifyRange()
        {
            double max, min;

            ReceiveAntennaWrapper ra = new ReceiveAntennaWrapper(ReceiveAntenna);
            min = ra.Min;
            max = ra.Max;

            DeviceDescriptionWrapper mastDescription = GetMastDescription((DeviceSettings)Mast);
            SettingsParameterWrapper lowerheight = mastDescription.GetParameter("LowerHeight");
            SettingsParameterWrapper upperheight = mastDescription.GetParameter("UpperHeight");

            if (lowerheight == null || upperheight == null)
                return;

            double val1 = lowerheight.ConvertedValue;
            double val2 = upperheight.ConvertedValue;

            // A range that already lies inside the mast limits is left untouched and produces no
            // message.
            if (min < val1 || max > val2)
            {
                Daltalix.Common.Messages.Info(Daltalix.Common.Utility.LocalizeString("MastHeightRangeInsufficient", resourceManager));
                ra.Min = Math.Max(min, val1);
                ra.Max = Math.Min(max, val2);
            }
        }

        /// <summary>
        /// Wraps the mast's Description. Any failure is rethrown with the mast name in the message,
        /// or with "device" if reading Name itself threw.
        /// </summary>
        private DeviceDescriptionWrapper GetMastDescription(DeviceSettings mast)
        {
            string paramMissing = "device";
            if (mast == null) return null;
            try
            {
                paramMissing = mast.Name;
                return new DeviceDescriptionWrapper(mast.Description);
            }
            catch (Exception ex) { throw new Exception("Can't get " + paramMissing + " parameters", ex); }
        }

        /// <summary>
        /// Delegates with a null validator, so the overload below creates its own.
        /// </summary>
        public bool CheckFactorFiles(bool openDialog)
        {
            return CheckFactorFiles(openDialog, null);
        }

        /// <summary>
        /// Reads the "Standard" value of ScanNorm and checks each factor plugin that standard
        /// requires against FrequencyRange. On the first failure it opens that factor's import
        /// dialog and returns false, so later factors are not checked in the same call. A standard
        /// that matches none of the strings returns true.
        /// </summary>
        public bool CheckFactorFiles(bool openDialog, SettingsValidator sv)
        {
            String scanType;

            if (sv == null)
                sv = new SettingsValidator();

            scanType = ((SettingsParameterWrapper)new SettingsGroupWrapper(ScanNorm).GetParameter("Standard")).Value.ToString();

            if (scanType == "ARC Dual Antenna Factor Method")
            {
                if (!sv.CheckMeasurementDataVsFR(DualAntennaFactor, (XmlElement)FrequencyRange, "errDafNotSet", "errFRvsDaf"))
                {
                    // Only the dual antenna dialog gets a synchronizer, so importing a DAF file
                    // can also update the frequency range, distance and antennas. The other
                    // dialogs pass null.
                    OpenFactorsFileDialog(DualAntennaFactor, new FSettingsSynchronizer(SynchnorizeWithDAF), new MeasurementImporter(new DAFParser()));
                    return false;
                }
            }

            // These groups are not exclusive. The two GSCF standards appear here and again below,
            // so they need transmit, receive and GSCF files.
            if (scanType == "CISPR 16-1-4 (clause 5.7.1)"
                || scanType == "CISPR 16-1-4 ed.2-2007 (clause 5.7.1)"
                || scanType == "ANSI C63.4 (swept frequency)"
                || scanType == "ANSI C63.4-2003 (swept frequency)"
                || scanType == "EN 50147-2"
                || scanType == "EN 50147-2, 1996"
                || scanType == "ANSI C63.5 (GSCF)"
                || scanType == "ANSI C63.5-2005 (GSCF)")
            {
                bool checkTransmit = true;
                bool checkReceive = true;

                // In advanced mode, a factor whose custom name is "None" is skipped. Otherwise
                // both antenna factors are always checked.
                if (frmNSA_SAC.AdvancedMode)
                {
                    checkTransmit = TransmitAntennaFactor.getCustomName() != "None";
                    checkReceive = ReceiveAntennaFactor.getCustomName() != "None";
                }

                if (checkTransmit)
                    if (!sv.CheckMeasurementDataVsFR(TransmitAntennaFactor, (XmlElement)FrequencyRange, "errTafNotSet", "errFRvsTaf"))
                    {
                        OpenFactorsFileDialog(TransmitAntennaFactor, null, new MeasurementImporter(new AFParser()));
                        return false;
                    }

                if (checkReceive)
                    if (!sv.CheckMeasurementDataVsFR(ReceiveAntennaFactor, (XmlElement)FrequencyRange, "errRafNotSet", "errFRvsRaf"))
                    {
                        OpenFactorsFileDialog(ReceiveAntennaFactor, null, new MeasurementImporter(new AFParser()));
                        return false;
                    }
            }

            if (scanType == "ANSI C63.5 (GSCF)" || scanType == "ANSI C63.5-2005 (GSCF)")
            {
                if (!sv.CheckMeasurementDataVsFR(GSCFactor, (XmlElement)FrequencyRange, "errGSCFNotSet", "errFRvsGSCF"))
                {
                    OpenFactorsFileDialog(GSCFactor, null, new MeasurementImporter(new DAFParser()));
                    return false;
                }
            }

            // The site reference factor file is imported through a GSCFParser.
            if (scanType == "Site Reference Method")
            {
                if (!sv.CheckMeasurementDataVsFR(SiteReferenceFactor, (XmlElement)FrequencyRange, "errSiteReferenceNotSet", "errFRvsSiteReference"))
                {
                    OpenFactorsFileDialog(SiteReferenceFactor, null, new MeasurementImporter(new GSCFParser()));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false for a null plugin, for a locked frequency range the DAF does not cover, or
        /// for any exception, which is logged and shown. Only the success path reaches
        /// NotifyUIUpdate.
        /// </summary>
        public bool SynchnorizeWithDAF(GenericPlugin dafPlugin)
        {
            if (dafPlugin == null)
                return false;

            XmlElement measurementInfo = (XmlElement)dafPlugin.getMeasurementInfo();

            SettingsParsers sp = new SettingsParsers();

            try
            {
                List<string> parametersToCheck = null;

                // When the settings are locked, the current frequency range is kept and the DAF
                // must cover it. When unlocked, the range is replaced by the one parsed from the
                // file.
                if (Locked)
                {
                    if (!(new SettingsValidator().CheckMeasurementDataVsFR(dafPlugin, (XmlElement)FrequencyRange, "errDafNotSet", "errFRvsDaf")))
                        return false;
                }
                else
                {
                    FrequencyRange = sp.ParseFrequencyRangeFromMeasurementDescription(measurementInfo);
                }

                // Distance and transmit antenna are replaced outright by the values parsed from
                // the file.
                MeasurementDistance = sp.ParseDistanceFromMeasurementDescription(measurementInfo);
                TransmitAntenna = sp.ParseTransmitAntennaFromMeasurementDescription(measurementInfo);

                XmlElement receiveAntenna = sp.ParseReceiveAntennaFromMeasurementDescription(measurementInfo);

                parametersToCheck = new List<string>();
                parametersToCheck.Add("Movement");

                // The parsed receive antenna is not assigned. Instead, the ReceiveAntenna getter
                // first creates a default with its Theory child if none exists, and that element
                // is then updated through Utility.SetEqual with a list holding only "Movement".
                Daltalix.Measurement.Settings.Utility.SetEqual(ReceiveAntenna, receiveAntenna, parametersToCheck);

                anyFieldChanged = true;
            }
            catch (Exception ex)
            {
                Daltalix.Common.Log.Error("SynchnorizeDAFSettings error", ex);
                Daltalix.Common.Messages.Error(ex.Message);
                return false;
            }

            NotifyUIUpdate();

            return true;
        }

        /// <summary>
        /// Copies references rather than clones, so afterwards both objects share the same plugins
        /// and XML elements. A null source leaves this object unchanged.
        /// </summary>
        public void SetEqualTo(MeasurementSettings source)
        {
            if (source != null)
            {
                base.SetEqualTo(source);

                dualAntennaPlugin = source.dualAntennaPlugin;
                transmitAntennaPlugin = source.transmitAntennaPlugin;
                receiveAntennaPlugin = source.receiveAntennaPlugin;
                siteReferencePlugin = source.siteReferencePlugin;
                gscfPlugin = source.gscfPlugin;

                transmitAntenna = source.transmitAntenna;
                receiveAntenna = source.receiveAntenna;
                scanNorm = source.scanNorm;
                frequencyRange = source.frequencyRange;
            }
        }

        /// <summary>
        /// The cast makes the base SetEqualTo run, so only base fields come from the base clone.
        /// Each own field then gets its own Clone() result, and null fields stay null without
        /// triggering the lazy defaults.
        /// </summary>
        public Object Clone()
        {
            MeasurementSettings settings = new MeasurementSettings();
            ((MeasurementSettingsMast)settings).SetEqualTo((MeasurementSettingsMast)base.Clone());

            if (dualAntennaPlugin != null)
                settings.dualAntennaPlugin = (GenericPlugin)dualAntennaPlugin.Clone();
            else
                settings.dualAntennaPlugin = null;

            if (transmitAntennaPlugin != null)
                settings.transmitAntennaPlugin = (GenericPlugin)transmitAntennaPlugin.Clone();
            else
                settings.transmitAntennaPlugin = null;

            if (receiveAntennaPlugin != null)
                settings.receiveAntennaPlugin = (GenericPlugin)receiveAntennaPlugin.Clone();
            else
                settings.receiveAntennaPlugin = null;

            if (siteReferencePlugin != null)
                settings.siteReferencePlugin = (GenericPlugin)siteReferencePlugin.Clone();
            else
                settings.siteReferencePlugin = null;

            if (gscfPlugin != null)
                settings.gscfPlugin = (GenericPlugin)gscfPlugin.Clone();
            else
                settings.gscfPlugin = null;

            if (transmitAntenna != null)
                settings.transmitAntenna = (XmlElement)transmitAntenna.Clone();
            else
                settings.transmitAntenna = null;
            if (receiveAntenna != null)
                settings.receiveAntenna = (XmlElement)receiveAntenna.Clone();
            else
                settings.receiveAntenna = null;
            if (scanNorm != null)
                settings.scanNorm = (XmlElement)scanNorm.Clone();
            else
                settings.scanNorm = null;
            return settings;
        }

        /// <summary>
        /// Reading DualAntennaFactor and ReceiveAntenna here creates their defaults if they are
        /// still null, so locking always has objects to act on. The base fields are locked last.
        /// </summary>
        public override void LockFields(bool value)
        {
            DualAntennaFactor.Settings.Locked = value;
            new SettingsGroupWrapper(ReceiveAntenna).SetLockedAttribute(value);

            base.LockFields(value);
        }
    }
}
