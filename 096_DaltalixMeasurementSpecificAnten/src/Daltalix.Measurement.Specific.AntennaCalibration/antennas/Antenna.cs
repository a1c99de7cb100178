/*
 * Holds an antenna's descriptive fields and a list of uncertainty entries, and picks from that
 * list the entry that fits a measurement setup. The constructor creates the empty list and sets
 * default frequency limits. Other code fills the list. getUncertainty scans it in insertion order
 * and uses IsInRange for the height and distance checks, so the earliest matching entry wins.
 */
using System;
using System.Collections.Generic;

namespace Daltalix.Measurement.Specific.AntennaCalibration.antennas
{
    /// <summary>
    /// Class that represents basic antenna stats and handles uncertainty sets.
    /// </summary>
    public class Antenna
    {
        public String AntennaType { get; set; }
        public String Model { get; set; }
        public String Polarization { get; set; }
        public double StartFrequency { get; set; }
        public double StopFrequency { get; set; }
        public String Impedance { get; set; }

        public AntennaUncertainty UncertaintyAF { get; set; }
        public AntennaUncertainty UncertaintyVSWR { get; set; }
        public AntennaUncertainty UncertaintyBalun { get; set; }

        public string Sn { get; set; }

        /// <summary>
        /// Getter-only and created by the constructor, so callers add entries to this list instead
        /// of replacing it.
        /// </summary>
        public List<AntennaUncertainty> UncertaintyBundle { get; }

        /// <summary>
        /// Returns the first entry that meets all of these tests: its height range holds both
        /// heights, its distance range holds distance, and its polarisation and procedure equal the
        /// arguments, where a null on either side counts as a match. Returns null when no entry
        /// matches. For example, range [1, 4] matches heights 1 and 4 but not 0.5 and 4.
        /// </summary>
        public AntennaUncertainty getUncertainty(double transmittAntennaLowerHeight, double transmittAntennaUpperHeight, double distance, string polarisation, string procedure)
        {
            AntennaUncertainty uncertainty = null;
            bool found = true;
            if (UncertaintyBundle != null)
            {
                foreach (AntennaUncertainty bundleMember in UncertaintyBundle)
                {
                    if (found &&
                        IsInRange(transmittAntennaLowerHeight, bundleMember.TransmittAntennaHeightRange) &&
                        IsInRange(transmittAntennaUpperHeight, bundleMember.TransmittAntennaHeightRange) &&
                        IsInRange(distance, bundleMember.DistanceRange) &&
                        (polarisation == null || bundleMember.Polarization == null || bundleMember.Polarization == polarisation) &&
                        (procedure == null || bundleMember.Procedure == null || bundleMember.Procedure == procedure))
                        return bundleMember;
                }
            }

            return uncertainty;
        }

        /// <summary>
        /// Both ends are inclusive. A null range matches any value. A NaN value also matches,
        /// because NaN fails both comparisons and reaches the else branch.
        /// </summary>
        private bool IsInRange(double current, double[] range)
        {
            if (range == null || ((current >= range[0]) && (current <= range[1])))
            {
                return true;
            }
            else
            {
                if (double.IsNaN(current))
                {
                    return true;
                }
                return false;
            }
        }

        public Antenna()
        {
            UncertaintyBundle = new List<AntennaUncertainty>();
            StartFrequency = 200; //200 Mhz is default in this case.
            StopFrequency = 1e3; //1 GHz is default in this case.
        }

    }
}
