/*
 * Settings panel for an evaluation measurement that adds nothing to pAFMeasurementSettings.
 */
using System.Windows.Forms;
using Daltalix.Measurement.Settings;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Specific.AntennaCalibration {
    public class pEvalMeasurementSettings : pAFMeasurementSettings {
        public pEvalMeasurementSettings() {
        }
    }
}
