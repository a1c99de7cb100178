/*
 * Makes the grid's selected trace the default for the current position in three tables of the Data
 * set, then refills the grid.
 */
#region Using directives

using System;
using System.Data;
using System.Windows.Forms;
using log4net;
using Daltalix.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.MsmntLogic;

using ZedGraph;
#endregion

namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
    public class pTracesView : Daltalix.Measurement.Gui.pTracesView
    {

        protected override void ActivateMenuItem_Click(object sender, System.EventArgs e)
        {
            string Index = MeasurementGridStatus.CurrentPositionID;
            int i = MeasurementGridStatus.CurrentTraceNumber;

            // Each table is keyed by the position ID with its own suffix, so position P1 uses P1,
            // P1_r and P1_fieldstrength.
            Daltalix.Measurement.Settings.Data.setDefaultTrace(Index, i, Data, "Traces");
            Daltalix.Measurement.Settings.Data.setDefaultTrace(Index + "_r", i, Data, "Results");
            Daltalix.Measurement.Settings.Data.setDefaultTrace(Index + "_fieldstrength", i, Data, "_fieldstrength");

            DataSet ds = Data;

            // FillGrid takes its argument by ref, hence the local ds.
            base.FillGrid(ref ds);
        }
    }
}
