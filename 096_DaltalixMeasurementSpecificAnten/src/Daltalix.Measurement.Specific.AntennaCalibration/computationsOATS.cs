/*
 * Searches a range of receive heights for the largest two-path field level in decibels. ed_db
 * combines a direct path with a path to the mirror image below the ground plane, with a phase set
 * by the difference in their lengths. EDMax drives the height scan, and the helpers supply the
 * path lengths, the phase per unit length and the angle conversion.
 */
using System;
using System.Runtime.CompilerServices;

namespace Daltalix.Measurement.Specific.AntennaCalibration.computations
{
    public static class ComputationsOATS
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double EDMax(double frequency, double distance, double tx_h, double rx_h_min, double rx_h_max, double rx_step, byte pol)
        {
            double h = rx_h_min;
            // Seeding with the level at rx_h_min means that if rx_h_min is above rx_h_max, the
            // loop never runs and that single level is still returned.
            double e_max_old = ed_db(h, frequency, distance, tx_h, pol);

            while (h <= rx_h_max)
            {
                double e_max = ed_db(h, frequency, distance, tx_h, pol);
                if (e_max > e_max_old)
                {
                    e_max_old = e_max;
                }

                h += rx_step;

                // Pulls an overshoot back to rx_h_max, so the top height is still tested: with min
                // 1, max 4 and step 0.4, the scan reaches 4.2, is pulled back to 4, then steps to
                // 4.4, which is not below 4.395, so the loop ends.
                if (h > rx_h_max && h < rx_h_max + rx_step - 0.005)
                {
                    h = rx_h_max;
                }
            }

            return e_max_old;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double ed_db(double hte, double freq, double dist, double hre, byte pol)
        {
            double r1 = R1(dist, hre, hte);
            double r2 = R2(dist, hre, hte);
            double ed;

            // A pol of 2 adds no extra phase on the image path and uses cubed path lengths; any
            // other value uses a 180-degree shift and plain lengths.
            if (pol == 2)
            {
                double phase = DegToRad(0.0) - beta_L(freq) * (r2 - r1);
                double cosPhase = Math.Cos(phase);
                ed = Math.Pow(dist, 2.0)
                     * Math.Sqrt(Math.Pow(r2, 6.0) + Math.Pow(r1, 6.0) + 2.0 * Math.Pow(r1, 3.0) * Math.Pow(r2, 3.0) * cosPhase)
                     * Math.Sqrt(49.2)
                     / (Math.Pow(r1, 3.0) * Math.Pow(r2, 3.0));
            }
            else
            {
                double phase = DegToRad(180.0) - beta_L(freq) * (r2 - r1);
                double cosPhase = Math.Cos(phase);
                ed = Math.Sqrt(Math.Pow(r2, 2.0) + Math.Pow(r1, 2.0) + 2.0 * r1 * r2 * cosPhase)
                     * Math.Sqrt(49.2)
                     / (r1 * r2);
            }

            return 20.0 * Math.Log10(ed);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double R1(double d3, double h1, double h2)
        {
            return Math.Sqrt(Math.Pow(d3, 2.0) + Math.Pow(h1 - h2, 2.0));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double R2(double d3, double h1, double h2)
        {
            return Math.Sqrt(Math.Pow(d3, 2.0) + Math.Pow(h1 + h2, 2.0));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double beta_L(double freq)
        {
            return 2.0 * Math.PI * freq / 299.79;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double DegToRad(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
