/*
 * Turns a VSWR and a reflection-coefficient tolerance into offsets from that VSWR. The VSWR is
 * converted to a reflection magnitude, shifted down and up by the tolerance, converted back, and
 * differenced against the start. A NaN result field means it was never set.
 */
namespace Daltalix.Measurement.Specific.AntennaCalibration
{
    public class VSWRUncertaintyResult
    {
        private double deltaPlus;
        private double deltaMinus;

        public VSWRUncertaintyResult()
        {
            deltaPlus = double.NaN;
            deltaMinus = double.NaN;
        }

        public VSWRUncertaintyResult(double deltaPlus, double deltaMinus)
        {
            this.deltaPlus = double.NaN;
            this.deltaMinus = double.NaN;
            DeltaPlus = deltaPlus;
            DeltaMinus = deltaMinus;
        }

        public double DeltaPlus { get => deltaPlus; set => deltaPlus = value; }

        public double DeltaMinus { get => deltaMinus; set => deltaMinus = value; }
    }

    public static class VSWRUncertaintyComputations
    {
        /// <summary>
        /// Example: vswr 2, deltar 0.1 gives r 1/3, then VSWRs 1.609 and 2.529, so DeltaPlus is
        /// about -0.391 and DeltaMinus about 0.529.
        /// </summary>
        public static VSWRUncertaintyResult VSWRUncertainty(double vswr, double deltar)
        {
            VSWRUncertaintyResult result = new VSWRUncertaintyResult();
            double r, R0, R1, R2;
            double deltaPlus, deltaMinus;

            r = (vswr - 1) / (vswr + 1);
            R0 = (1 + r) / (1 - r);

            R1 = r - deltar;
            R2 = r + deltar;

            double vswr1 = (1 + R1) / (1 - R1);
            double vswr2 = (1 + R2) / (1 - R2);

            deltaPlus = vswr1 - R0;
            deltaMinus = vswr2 - R0;

            // A negative lowered coefficient clamps DeltaPlus to 1 - vswr, so the bound stops at
            // VSWR 1.
            if (R1 < 0)
            {
                result.DeltaPlus = 1 - vswr;
            }
            else
            {
                result.DeltaPlus = deltaPlus > 0 ? double.NegativeInfinity : deltaPlus;
            }

            // If r + deltar exceeds 1 the converted VSWR goes negative, and DeltaMinus becomes
            // positive infinity.
            result.DeltaMinus = deltaMinus < 0 ? double.PositiveInfinity : deltaMinus;

            return result;
        }
    }
}
