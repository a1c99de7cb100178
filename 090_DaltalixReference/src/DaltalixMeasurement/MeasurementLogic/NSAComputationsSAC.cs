/*
 * Computes theoretical NSA values in dB over a reflecting ground plane, optionally caching them in
 * a "Theoretical" table of a caller's DataSet. The DataSet overload looks up the cache by
 * frequency and position type, and calls the numeric overload only when the value is not there,
 * then writes the new value back. The numeric overload uses a closed form when both the transmit
 * height and the lowest receive height are zero. Otherwise it scans receive heights and keeps the
 * strongest combined direct-plus-reflected field term, which is built from the path-length and
 * wavenumber helpers.
 */
using System;
using System.Linq;
using System.Data;

namespace Daltalix.Measurement.MsmntLogic {
    public static class NSAComputationsSAC {
        /// <summary>
        /// Cache lookups use only the frequency (column "x") and postype as the key. A stored value
        /// is therefore returned even if distance, heights, step or pol differ on a later call. The
        /// DataSet is changed in place: a table, a column or a row may be added.
        /// </summary>
        public static double ComputeNSATheo(DataSet data, string postype, double frequency, double distance, double tx_h, double rx_h_min, double rx_h_max, double rx_step, byte pol) {
            double NSA;

            if (postype == null)
                throw new Exception("Position type not recognized for theoretical NSA computation");

            // With no DataSet nothing is cached, so each call recomputes the value.
            if (data == null) {
                // No dataset

                NSA = ComputeNSATheo(frequency, distance, tx_h, rx_h_min, rx_h_max, rx_step, pol);
            }
            else {
                // Determine whether the Theoretical dataset has already been computed
                if (data.Tables.Contains("Theoretical")) {
                    // Yes
                    DataTable theo = data.Tables["Theoretical"];

                    if (theo.Columns.Contains(postype)) {
                        // First, retrieve the NSA value for this frequency
                        string filter = "x = " + Daltalix.Common.Utility.DoubleToString(frequency);
                        // Select compares the stored x with the frequency text built by
                        // DoubleToString, so a row is reused only when it matches exactly;
                        // otherwise a new row for this frequency is appended.
                        DataRow[] rows = theo.Select(filter);

                        if (rows.Length == 0) {
                            // Frequency not yet present: add a row for it
                            NSA = ComputeNSATheo(frequency, distance, tx_h, rx_h_min, rx_h_max, rx_step, pol);

                            DataRow row = theo.NewRow();
                            row["x"] = frequency;
                            row[postype] = NSA;
                            theo.Rows.Add(row);
                        }
                        else if (rows[0][postype] == DBNull.Value) {
                            // This posType's NSA not yet computed
                            NSA = ComputeNSATheo(frequency, distance, tx_h, rx_h_min, rx_h_max, rx_step, pol);
                            // Fills only this position type's cell in the existing row and leaves
                            // the other position types' values in that row unchanged.
                            rows[0][postype] = NSA;
                        }
                        else
                            NSA = (double)rows[0][postype];
                    }
                    else {
                        // This posType has no column yet
                        NSA = ComputeNSATheo(frequency, distance, tx_h, rx_h_min, rx_h_max, rx_step, pol);

                        // When the column is added to an existing table, the rows already there
                        // get DBNull in it. The DBNull check in the branch above later treats
                        // those cells as not yet computed.
                        DataColumn col = new DataColumn(postype, typeof(double));
                        theo.Columns.Add(col);

                        string filter = "x = " + Daltalix.Common.Utility.DoubleToString(frequency);
                        DataRow[] rows = theo.Select(filter);
                        if (rows.Length == 0) {
                            DataRow row = theo.NewRow();
                            row["x"] = frequency;
                            row[postype] = NSA;
                            theo.Rows.Add(row);
                        }
                        else
                            rows[0][postype] = NSA;
                    }
                }
                else {
                    // Theoretical dataset not yet computed
                    NSA = ComputeNSATheo(frequency, distance, tx_h, rx_h_min, rx_h_max, rx_step, pol);

                    // The new table holds only x and the current postype column; other position
                    // types become extra columns on later calls.
                    DataTable theo = new DataTable("Theoretical");
                    DataColumn xCol = new DataColumn("x", typeof(double));
                    DataColumn col = new DataColumn(postype, typeof(double));

                    theo.Columns.Add(xCol);
                    theo.Columns.Add(col);

                    DataRow row = theo.NewRow();
                    row["x"] = frequency;
                    row[col] = NSA;
                    theo.Rows.Add(row);

                    // Add this NSA table to the dataset
                    data.Tables.Add(theo);
                }
            }

            return NSA;
        }
        #region Theoretical NSA computation
        // Maximum of the field term over the scanned receive antenna heights
        private static double ComputeMaxFieldTerm(double frequency, double distance, double tx_h, double rx_h_min, double rx_h_max, double rx_step, byte pol)
        {
            // The value at rx_h_min seeds max. If rx_h_min is above rx_h_max the loop never runs,
            // and that single value is returned.
            double rx_h = rx_h_min;
            double max = ComputeFieldTerm(rx_h, frequency, distance, tx_h, pol);

            while (rx_h <= rx_h_max)
            {
                double value = ComputeFieldTerm(rx_h, frequency, distance, tx_h, pol);
                if (value > max)
                    max = value;

                // If this step overshoots rx_h_max by less than nearly a full step, the height
                // snaps back to rx_h_max once. Example: min 1, max 4, step 2 scans 1 and 3, then 5
                // snaps to 4; the next value, 6, is not below 5.995, so the loop ends.
                rx_h += rx_step;

                // Make sure the top height is scanned as well
                if (rx_h > rx_h_max && rx_h < rx_h_max + rx_step - 0.005)
                    rx_h = rx_h_max;
            }

            return max;
        }

        // Field term in dB for one receive antenna height (pol 2 is vertical)
        private static double ComputeFieldTerm(double rx_h, double frequency, double distance, double tx_h, byte pol)
        {
            double direct = DirectPath(distance, tx_h, rx_h);
            double reflected = ReflectedPath(distance, tx_h, rx_h);
            double phase, cosPhase, field;

            // pol 2 uses a 0° reflection phase with cubed path lengths scaled by distance squared.
            // Any other value uses a 180° reflection phase with plain path lengths.
            if (pol == 2)
            {
                // The phase is the reflection phase minus the extra electrical length of the
                // reflected path. Its cosine decides whether the two rays add or cancel.
                phase = DegToRad(0d) - WaveNumber(frequency) * (reflected - direct);
                cosPhase = Math.Cos(phase);
                field = Math.Pow(distance, 2d) * Math.Sqrt(Math.Pow(reflected, 6d) + Math.Pow(direct, 6d) + 2d * Math.Pow(direct, 3d) * Math.Pow(reflected, 3d) * cosPhase) * Math.Sqrt(49.2) / (Math.Pow(direct, 3d) * Math.Pow(reflected, 3d));
            }
            else
            {
                phase = DegToRad(180d) - WaveNumber(frequency) * (reflected - direct);
                cosPhase = Math.Cos(phase);
                field = Math.Sqrt(Math.Pow(reflected, 2d) + Math.Pow(direct, 2d) + 2d * direct * reflected * cosPhase) * Math.Sqrt(49.2) / (direct * reflected);
            }

            // The result is converted to dB as 20·log10 because field is an amplitude.
            return 20d * Math.Log10(field);
        }

        private static double DirectPath(double distance, double tx_h, double rx_h)
        {
            // Example: distance 3, tx_h 1, rx_h 2 gives sqrt(9+1) = 3.162.
            return Math.Sqrt(Math.Pow(distance, 2d) + Math.Pow(tx_h - rx_h, 2d));
        }

        private static double ReflectedPath(double distance, double tx_h, double rx_h)
        {
            // The reflected ray runs to the mirror image of the transmitter below the ground
            // plane, which is why the heights are added. With the same inputs as above it gives
            // sqrt(9+9) = 4.243.
            return Math.Sqrt(Math.Pow(distance, 2d) + Math.Pow(tx_h + rx_h, 2d));
        }

        private static double WaveNumber(double frequency)
        {
            // Dividing by 299.79 gives 2π/λ in radians per metre when frequency is in MHz and
            // lengths are in metres. At 299.79 MHz the result is 2π.
            return (2d * Math.PI * frequency) / 299.79;
        }

        private static double DegToRad(double degrees)
        {
            return (degrees * Math.PI) / 180d;
        }
        #endregion
        // Compute theoretical NSA for a specific frequency and distance
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static double ComputeNSATheo(double frequency, double distance, double tx_h, double rx_h_min, double rx_h_max, double rx_step, byte pol)
        {
            // The closed form is used only when both tx_h and rx_h_min are exactly zero. Example:
            // frequency 100 and distance 10 give 32 − 20·log10(10) = 12 dB. Otherwise the maximum
            // field term from the height scan is subtracted.
            if (tx_h == 0 && rx_h_min == 0)
                return 32d - 20d * Math.Log10(frequency / distance);
            else
                return 48.92 - 20d * Math.Log10(frequency) - ComputeMaxFieldTerm(frequency, distance, tx_h, rx_h_min, rx_h_max, rx_step, pol);
        }

    }
}
