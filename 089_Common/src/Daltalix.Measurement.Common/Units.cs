/*
 * Holds constant unit label strings such as MHz, dB, dBm and dBμV/m, with "1" for unitless values.
 */
namespace Daltalix.Measurement.Common
{
    public static class Units
    {
        public const string MHz = "MHz";
        public const string dB = "dB";
        public const string dBm = "dBm";
        public const string dBuVperm = "dBμV/m";
        public const string NOUNIT = "1";
        public const string NA = "NA";
    }
}
