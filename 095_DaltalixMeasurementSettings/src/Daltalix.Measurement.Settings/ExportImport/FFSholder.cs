/*
 * Bundles a plugin with the importer and settings synchronizer passed to the constructor, and
 * hands them back through getters. It also carries a preferred result id that callers can change.
 * The three references are readonly and stored as given, with no null checks.
 */
using Daltalix.Plugins;
using System.Runtime.CompilerServices;

namespace Daltalix.Measurement.Settings
{
    public class FFSholder
    {

        private readonly MeasurementImporter parser;
        private readonly GenericPlugin genericMeasurement;
        private readonly FSettingsSynchronizer synchronizer;

        /// <summary>
        /// This is the only field that changes after construction, and it stays null until the
        /// property setter runs.
        /// </summary>
        private string preferedResultId;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FFSholder(GenericPlugin plugin, MeasurementImporter parser, FSettingsSynchronizer synchronizer)
        {
            this.genericMeasurement = plugin;
            this.parser = parser;
            this.synchronizer = synchronizer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FSettingsSynchronizer getSynchronizer()
        {
            return this.synchronizer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GenericPlugin getGenericMeasurement()
        {
            return this.genericMeasurement;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MeasurementImporter getParser()
        {
            return this.parser;
        }

        public string PreferedResultId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.preferedResultId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.preferedResultId = value;
            }
        }

    }
}
