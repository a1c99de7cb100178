/*
 * Marks the trace picked in the measurement grid as the default and selected trace for its
 * position, then refreshes the grid. The same update runs over three tables, "Traces", "Results"
 * and "_dsa". In each table it touches only rows whose "id" is the position ID plus that table's
 * suffix, and it sets the flags to true only where "no" equals the current trace number.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Common;

namespace Daltalix.Measurement.Gui.NSA
{
    public class pTracesView : Daltalix.Measurement.Gui.pTracesView
    {
        protected override void ActivateMenuItem_Click(object sender, EventArgs e)
        {
            string posid = (string)MeasurementGridStatus.CurrentPositionID;
            int tn = MeasurementGridStatus.CurrentTraceNumber;
            // Trace numbers below 1 mean no trace is chosen, so no rows change.
            if (tn < 1) return;

            DataSet ds = Data;
            if (ds == null) return;

            foreach (DataRow row in ds.Tables["Traces"].Rows)
            {
                if (!row["id"].Equals(posid)) continue;
                // Equals on the boxed cell matches only when "no" holds an Int32 with the same
                // value. Each other trace of the position is cleared, so only the chosen number
                // stays flagged.
                if (!row["no"].Equals(tn))
                {
                    row["default"] = false;
                    row["selected"] = false;
                }
                else
                {
                    row["default"] = true;
                    row["selected"] = true;
                }
            }

            // Results rows use the position ID plus "_r"; for position "P1" that is "P1_r".
            string dbpos = posid + "_r";
            foreach (DataRow row in ds.Tables["Results"].Rows)
            {
                if (!row["id"].Equals(dbpos)) continue;
                if (!row["no"].Equals(tn))
                {
                    row["default"] = false;
                    row["selected"] = false;
                }
                else
                {
                    row["default"] = true;
                    row["selected"] = true;
                }
            }

            // Rows in the "_dsa" table use the suffix "_dsa", so "P1" becomes "P1_dsa".
            string dsaid = posid + "_dsa";
            foreach (DataRow row in ds.Tables["_dsa"].Rows)
            {
                if (!row["id"].Equals(dsaid)) continue;
                if (!row["no"].Equals(tn))
                {
                    row["default"] = false;
                    row["selected"] = false;
                }
                else
                {
                    row["default"] = true;
                    row["selected"] = true;
                }
            }

            // Rebuilds the grid from the updated DataSet so the new default and selected flags
            // show.
            FillGrid(ref ds);
        }

    }
}
