/*
 * Sorts measurement plugins into correction-factor classes and decides whether two plugins are
 * compatible. A static table, filled once, maps plugin names to a class. getPluginClass checks
 * that table first. For the name "AntennaPairCalibration" it instead reads the Method value from
 * the plugin's measurement description. Any other name gives NA. isPluginCompatible accepts two
 * plugins with the same name, and otherwise compares their classes.
 */
using System.Collections.Generic;
using System.Xml;
using Daltalix.Plugins;
using Daltalix.Measurement.Settings.settingswrappers;
using System.Runtime.CompilerServices;

namespace Daltalix.Measurement.Settings
{
    public class CompatibilityCheck
    {
        /// <summary>
        /// NA is returned for a null plugin, an unlisted name, or an AntennaPairCalibration method
        /// that is not recognised.
        /// </summary>
        public enum PLUGIN_CLASS_ID : int
        {
            SIMPLE_ANTENNA_FACTOR = 0,
            DUAL_ANTENNA_FACTOR = 1,
            CABLE_LOSS = 2,
            NA = 3
        }

        /// <summary>
        /// Filled once in the static constructor and keyed case-sensitively; Add throws on a
        /// repeated name, so each name may appear only once.
        /// </summary>
        private static readonly Dictionary<string, PLUGIN_CLASS_ID> PluginLookUp;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CompatibilityCheck()
        {
            PluginLookUp = new Dictionary<string, PLUGIN_CLASS_ID>();
            PluginLookUp.Add("AntennaCalibrationFreespace", PLUGIN_CLASS_ID.SIMPLE_ANTENNA_FACTOR);
            PluginLookUp.Add("SiteReferenceFreeSpaceFactor", PLUGIN_CLASS_ID.SIMPLE_ANTENNA_FACTOR);
            PluginLookUp.Add("AntennaCalibrationSSM", PLUGIN_CLASS_ID.SIMPLE_ANTENNA_FACTOR);
            PluginLookUp.Add("AntennaCalibrationSAM", PLUGIN_CLASS_ID.SIMPLE_ANTENNA_FACTOR);
            PluginLookUp.Add("ReceiveAntennaFactor", PLUGIN_CLASS_ID.SIMPLE_ANTENNA_FACTOR);
            PluginLookUp.Add("TransmitAntennaFactor", PLUGIN_CLASS_ID.SIMPLE_ANTENNA_FACTOR);
            PluginLookUp.Add("ReferenceAntennaFactor", PLUGIN_CLASS_ID.SIMPLE_ANTENNA_FACTOR);
            PluginLookUp.Add("DualAntennaFactor", PLUGIN_CLASS_ID.DUAL_ANTENNA_FACTOR);
            PluginLookUp.Add("GeometrySpecificCorrectionFactor", PLUGIN_CLASS_ID.DUAL_ANTENNA_FACTOR);
            PluginLookUp.Add("SiteReferenceFactor", PLUGIN_CLASS_ID.DUAL_ANTENNA_FACTOR);
            PluginLookUp.Add("ProtectiveAttenuator", PLUGIN_CLASS_ID.CABLE_LOSS);
            PluginLookUp.Add("CableLoss", PLUGIN_CLASS_ID.CABLE_LOSS);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool isPluginCompatible(GenericPlugin plugin1, GenericPlugin plugin2)
        {
            // A null on either side is never compatible, even when both are null.
            if ((object)plugin1 == null || (object)plugin2 == null)
                return false;
            // A matching name decides the result before any classification, so a plugin is always
            // compatible with another of the same name.
            if ((string)plugin1.getName() == (string)plugin2.getName())
                return true;
            // Different names can still match by class; for example, CableLoss and
            // ProtectiveAttenuator both map to CABLE_LOSS.
            return getPluginClass(plugin1) == getPluginClass(plugin2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PLUGIN_CLASS_ID getPluginClass(GenericPlugin plugin)
        {
            if ((object)plugin == null)
                return PLUGIN_CLASS_ID.NA;
            if (PluginLookUp.ContainsKey((string)plugin.getName()))
                return PluginLookUp[(string)plugin.getName()];
            // AntennaPairCalibration is not in the table because its class depends on the method
            // recorded in its measurement info.
            if ((string)plugin.getName() != "AntennaPairCalibration")
                return PLUGIN_CLASS_ID.NA;

            // "APC_Freespace" maps to SIMPLE_ANTENNA_FACTOR and "APC_Groundplane" to
            // DUAL_ANTENNA_FACTOR; any other method gives NA.
            MeasurementDescriptionWrapper measurementDescriptionWrapper = new MeasurementDescriptionWrapper((XmlElement)plugin.getMeasurementInfo());
            string method = (string)measurementDescriptionWrapper.Method.Value;
            if (method == "APC_Freespace")
                return PLUGIN_CLASS_ID.SIMPLE_ANTENNA_FACTOR;
            if (method == "APC_Groundplane")
                return PLUGIN_CLASS_ID.DUAL_ANTENNA_FACTOR;
            return PLUGIN_CLASS_ID.NA;
        }

    }
}
