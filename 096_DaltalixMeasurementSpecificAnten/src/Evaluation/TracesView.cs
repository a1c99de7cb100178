/*
 * Trace view in which activating a trace makes it the default trace for the current position and
 * then refreshes the results.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Daltalix.Measurement.Gui;

namespace Daltalix.Measurement.Specific.AntennaCalibration {
    public class pTracesView : Gui.pTracesView {
        public pTracesView() {
        }

        protected override void ActivateMenuItem_Click(object sender, EventArgs e) {
            Daltalix.Measurement.Settings.Data.setDefaultTrace(MeasurementGridStatus.CurrentPositionID,
                MeasurementGridStatus.CurrentTraceNumber, Data, "Traces");

            DataSet data = Data;
            // The grid is refilled before ComputeResults runs, and cell-selection handling is
            // applied again after the results are computed.
            FillGrid(ref data);

            // выполнить вычисления
            PluginRoot.ComputeResults();

            HandleMeasurementGridCellsSelection();
        }

    }
}
