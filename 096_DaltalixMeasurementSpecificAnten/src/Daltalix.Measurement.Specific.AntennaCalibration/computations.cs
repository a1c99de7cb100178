/*
 * Converts measured levels into factors in decibels, either from one two-antenna reading or from
 * three pairwise readings, and turns a factor back into a gain; every term is a base-10 logarithm
 * of frequency and distance, built through lambda, L2 and hP50.
 */
using System;
using System.Runtime.CompilerServices;

namespace Daltalix.Measurement.Specific.AntennaCalibration.computations
{
    public static class ComputationsFS
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double ComputeAF_2ant(double p0, double m, double freq, double d)
        {
            double lambda = ComputationsFS.lambda(freq);
            // Halving the sum makes su the share of one antenna; passing this result to
            // ComputeGain with the same freq gives su back, since both use the same
            // 20·log10(9.73/lambda) term.
            double su = 0.5 * (20.0 * Math.Log10(4.0 * Math.PI * d / lambda) + m - p0);
            return 20.0 * Math.Log10(9.73 / lambda) - su;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double ComputeAF1_3ant(double p0, double m1, double m2, double m3, double freq, double d)
        {
            // The three solvers each add two readings and subtract the third, rotating which one
            // is subtracted, so all three results come from the same inputs.
            double p = (m1 + m2 - m3 - p0 - hP50(freq, d)) * 0.5;
            return L2(freq) - p;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double ComputeAF2_3ant(double p0, double m1, double m2, double m3, double freq, double d)
        {
            double p = (m3 + m1 - m2 - p0 - hP50(freq, d)) * 0.5;
            return L2(freq) - p;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double ComputeAF3_3ant(double p0, double m1, double m2, double m3, double freq, double d)
        {
            double p = (m2 + m3 - m1 - p0 - hP50(freq, d)) * 0.5;
            return L2(freq) - p;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double L2(double d)
        {
            // For freq 100 this gives 40 - 29.78 = 10.22.
            return 20.0 * Math.Log10(d) - 29.78;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double hP50(double d, double e)
        {
            return 20.0 * Math.Log10(300.0 / (d * 4.0 * Math.PI * e));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double ComputeGain(double af, double freq)
        {
            double lambda = ComputationsFS.lambda(freq);
            return 20.0 * Math.Log10(9.73 / lambda) - af;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double lambda(double freq)
        {
            return 300.0 / freq;
        }
    }
}
