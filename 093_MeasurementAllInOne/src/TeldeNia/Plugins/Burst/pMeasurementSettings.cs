/*
 * Builds the parameter grid for this measurement plugin's settings panel. UpdateUI reads the
 * selected standard from the scan-norm group and uses it to choose which factor holders to add. It
 * then adds the common groups and gives the finished list to pParameters. Settings come from the
 * plugin root when one is set, and otherwise from a newly created MeasurementSettings. Assigning
 * PluginRoot subscribes a handler to the settings' UpdateUINotifier.
 */
namespace Daltalix.Measurement.Plugins.NSA_FAR
{
    #region using ...
    using System;
    using System.Collections;
    using System.Windows.Forms;

    using log4net;

    using Daltalix.Common;

    using Daltalix.Plugins;

    using Daltalix.Measurement.Common;
    using Daltalix.Measurement.Report;
    using Daltalix.Measurement.Settings;
    using Daltalix.Measurement.Gui;

    using Daltalix.Hardware.Common;

    using Daltalix.Measurement.MsmntLogic;
    using Daltalix.Measurement.Base;
    #endregion

    public partial class pMeasurementSettings : Daltalix.Measurement.Gui.pMeasurementSettings
    {
        #region ИЗМЕРЯЕМЫЕ ПАРАМЕТРЫ
        public override void UpdateUI()
        {
            base.UpdateUI();

            // Items are assigned to GridData in the order they are added to this list.
            ArrayList gd = new ArrayList();

            SettingsGroupWrapper sgw_scannorm = new SettingsGroupWrapper(MeasurementSettings.ScanNorm);
            gd.Add(sgw_scannorm);

            // The match is on exact string literals, so a standard that matches none of them gets
            // no factor holders, only the common rows below.
            String standard = sgw_scannorm.GetParameter("Standard").Value.ToString();

            if (standard == "ARC Transmission Loss Method" ||
                standard == "CISPR 16-1-4 (Site Reference)" ||
                standard == "CISPR 16-1-4 ed.2-2007 (Site Reference)")
            {
                // The ARC and Site Reference standards get a site reference free-space factor
                // holder, synchronized through SynchnorizeWithSiteReferenceFactor.
                FFSholder SAR = new FFSholder(
                    MeasurementSettings.SiteReferenceFreeSpaceFactor,
                    new MeasurementImporter(new SARefParser()),
                    new FSettingsSynchronizer(MeasurementSettings.SynchnorizeWithSiteReferenceFactor));

                gd.Add(SAR);
            }

            if (standard == "CISPR 16-1-4 (NSA method)" ||
                standard == "CISPR 16-1-4 ed.2-2007 (NSA method)")
            {
                // The NSA standards get separate transmit and receive antenna factor holders, each
                // passed null for its synchronizer.
                FFSholder TAF = new FFSholder(
                    MeasurementSettings.TransmitAntennaFactor,
                    new MeasurementImporter(new AFParser()),
                    null);
                gd.Add(TAF);

                FFSholder RAF = new FFSholder(
                    MeasurementSettings.ReceiveAntennaFactor,
                    new MeasurementImporter(new AFParser()),
                    null);
                gd.Add(RAF);
            }

            gd.Add(new SettingsGroupWrapper(MeasurementSettings.FrequencyRange));
            gd.Add(MeasurementSettings.FrequencyStep);

            SettingsGroupWrapper sgw_measurementdistance = new SettingsGroupWrapper(MeasurementSettings.MeasurementDistance);
            // Both wrappers wrap the same MeasurementDistance, but only sgw_measurementdistance is
            // added to the grid. For example, "CISPR 16-1-4 (Site Reference)" marks the distance
            // Critical and leaves its locked attribute alone, while "ARC Transmission Loss Method"
            // unlocks it and sets Critical to false.
            MeasurementDistanceWrapper mdw_measurementdistance = new MeasurementDistanceWrapper(MeasurementSettings.MeasurementDistance);

            if (standard == "CISPR 16-1-4 (Site Reference)" ||
                standard == "CISPR 16-1-4 ed.2-2007 (Site Reference)")
            {
                mdw_measurementdistance.Critical = true;
            }
            else
            {
                sgw_measurementdistance.SetLockedAttribute(false);
                mdw_measurementdistance.Critical = false;
            }

            gd.Add(sgw_measurementdistance);

            SettingsGroupWrapper sgw_transmitantenna, sgw_receiveantenna;
            sgw_transmitantenna = new SettingsGroupWrapper(MeasurementSettings.TransmitAntenna);
            gd.Add(sgw_transmitantenna);

            sgw_receiveantenna = new SettingsGroupWrapper(MeasurementSettings.ReceiveAntenna);
            gd.Add(sgw_receiveantenna);

            gd.Add(MeasurementSettings.Limit);

            // The protective attenuator holder is added for every standard.
            FFSholder PA = new FFSholder(
                MeasurementSettings.ProtectiveAttenuator,
                new MeasurementImporter(new PAParser()),
                new FSettingsSynchronizer(MeasurementSettings.SynchnorizeWithProtectiveAttenuator));
            gd.Add(PA);

            // IgnoreFieldsLock is set before GridData is assigned.
            pParameters.IgnoreFieldsLock = IgnoreFieldsLock;
            pParameters.GridData = gd;
        }
        #endregion

        public pMeasurementSettings()
        {
            // pl is still null here, so this first build reads a newly created default
            // MeasurementSettings.
            UpdateUI();
        }

        public frmNSA_FAR PluginRoot
        {
            set
            {
                pl = value;

                // The subscription is made only for a non-null root.
                if (pl != null)
                    pl.Settings.MeasurementSettings.UpdateUINotifier += MeasurementSettings_UpdateUINotifier;
            }

            get
            {
                return pl;
            }
        }

        MeasurementSettings MeasurementSettings
        {
            get
            {
                // With no root set, each access returns a separate new instance, so UpdateUI's
                // separate reads do not share one object.
                if (pl == null)
                    return new MeasurementSettings();

                return pl.Settings.MeasurementSettings;
            }
        }

        public Daltalix.Hardware.Common.DeviceDriverPool DriverPool
        {
            get
            {
                // With no root set, this returns null.
                if (pl != null)
                    return pl.DriverPool;

                return null;
            }
        }

        #region Global Variables
        /// <summary>
        /// pl is the backing field shared by PluginRoot, MeasurementSettings and DriverPool.
        /// </summary>
        frmNSA_FAR pl;
        #endregion
    }
}
