/*
 * Exposes the standard settings factory's settings under the plugin's own namespace. Every method
 * passes straight through to one standard factory instance created along with this object and
 * returns its result unchanged. The plugin therefore gets the same receive antenna, cable loss,
 * attenuator, frequency and dummy device settings as the standard factory.
 */
using System.Collections.Generic;
using System.Xml;
using Daltalix.Plugins;
using Daltalix.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    public class SettingsFactory
    {
        /// <summary>
        /// A single instance serves every call on this factory; being readonly, it cannot be
        /// replaced after construction.
        /// </summary>
        private readonly Daltalix.Measurement.Settings.SettingsFactory stdSettingsFactory = new Daltalix.Measurement.Settings.SettingsFactory();

        public SettingsFactory()
        {
        }

        public GenericPlugin getReceiveAntennaFactorSettings()
        {
            return stdSettingsFactory.getReceiveAntennaFactorSettings();
        }

        public GenericPlugin getCableLossFactorSettings()
        {
            return stdSettingsFactory.getCableLossFactorSettings();
        }

        public GenericPlugin getProtectiveAttenuatorSettings()
        {
            return stdSettingsFactory.getProtectiveAttenuatorSettings();
        }

        public Params getFrequencyStepSettings()
        {
            return stdSettingsFactory.getFrequencyStepSettings();
        }

        /// <summary>
        /// Passes the list on unchanged; the standard factory decides how the value pairs are used.
        /// </summary>
        public Params getFrequencyStepSettings(List<ValuesPair> list)
        {
            return stdSettingsFactory.getFrequencyStepSettings(list);
        }

        public XmlElement getReceiveAntennaSettings()
        {
            return stdSettingsFactory.getReceiveAntennaSettings();
        }

        public XmlElement getFrequencyRangeSettings()
        {
            return stdSettingsFactory.getFrequencyRangeSettings();
        }

        /// <summary>
        /// The dummy device settings also come from the standard factory, so this plugin's defaults
        /// stay the same as the standard ones.
        /// </summary>
        public DeviceSettings getDummyTransmitterSettings()
        {
            return stdSettingsFactory.getDummyTransmitterSettings();
        }

        public DeviceSettings getDummyReceiverSettings()
        {
            return stdSettingsFactory.getDummyReceiverSettings();
        }

        public DeviceSettings getDummyMastSettings()
        {
            return stdSettingsFactory.getDummyMastSettings();
        }
    }
}
