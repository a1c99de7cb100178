/*
 * Writes the mast state into the status strip from a device description: a localized "Mast"
 * prefix, then either a moving marker or the height-scan value with its unit, and enables the
 * start button once the mast is idle.
 */
using System.Windows.Forms;
using log4net;
using Daltalix.Measurement.Settings;
using Daltalix.Common;
using Daltalix.Hardware.Communication;
using Daltalix.Hardware.Common;

namespace Daltalix.Measurement.Gui
{
    public class pStartMeasurementHeightScan : pStartMeasurement
    {
        /// <summary>
        /// Holds the last reported moving state, so a description without a "Moving" parameter
        /// reuses the previous value.
        /// </summary>
        protected bool isMastMoving;

        protected void UpdateMastStatus(DeviceDescriptionWrapper data)
        {
            SettingsParameterWrapper paramHeightScan = null;
            string HeightScan = null;
            SettingsParameterWrapper paramMoving = null;

            if (data == null) return;

            toolStripStatusLabel1.Text = Daltalix.Common.Utility.LocalizeString("Mast", resourceManager) + ": ";

            paramHeightScan = data.GetParameter("HeightScan");
            HeightScan = string.Empty;
            if (paramHeightScan != null)
            {
                // Value and unit are joined with no space, for example 120 and "cm" give "120cm".
                HeightScan = paramHeightScan.Value + paramHeightScan.Unit;
            }

            paramMoving = data.GetParameter("Moving");
            if (paramMoving != null)
            {
                isMastMoving = (bool) paramMoving.Value;
            }

            if (isMastMoving)
            {
                toolStripStatusLabel1.Text = toolStripStatusLabel1.Text + Daltalix.Common.Utility.LocalizeString("moving", resourceManager) + "...";
                // Returning here leaves the start button unchanged while the mast moves.
                return;
            }

            toolStripStatusLabel1.Text = toolStripStatusLabel1.Text + HeightScan;

            if (!btnStart.Enabled)
            {
                btnStart.Enabled = true;
            }
        }
    }
}
