/*
 * Defines the measurement kinds and a base GUI layout for antenna-calibration plugins. Its
 * ShowMeasurementInfo opens a modal info dialog on a settings object's description, writes the
 * edited description back, and copies a non-empty order number into the settings' custom name.
 */
using System;
using Daltalix.Measurement.Gui;
using Daltalix.Plugins;
using Daltalix.Measurement.Settings.settingswrappers;

namespace Daltalix.Measurement.Specific.AntennaCalibration
{
    public enum MEASUREMENT_TYPE
    {
        AF,
        VSWR,
        BALUN,
        EVAL,
        GAIN,
        NA
    }

	/// <summary>
	/// setting common to all AF measurements
	/// </summary>
	public abstract class AntcalPluginGUI : BasicMeasurementGUILayout
	{
        protected AntcalPluginGUI(IBaseApplication parent) : base(parent)
        {
        }

        /// <summary>
        /// displays information about current measurement
        /// </summary>
        protected void ShowMeasurementInfo(GenericSettings settings)
        {
            // A null settings does nothing, and no dialog is shown.
            if (settings != null)
            {
                frmMeasurementInfo info = new frmMeasurementInfo(settings.Description);
                // While the dialog is open, parameter edits made in it are passed on to this
                // layout's pMsmntSettings_ParameterEdited handler.
                info.ParameterEdited += new Daltalix.Measurement.Settings.ParameterChangedEventHandler(this.pMsmntSettings_ParameterEdited);
                info.ShowDialog(this);
                settings.Description = info.Settings;
                MeasurementDescriptionWrapper wr = new MeasurementDescriptionWrapper(settings.Description);
                // CustomName stays unchanged when the order number is null or empty, so a blank
                // order field keeps the earlier name.
                if (wr.OrderNoParameter.Value != null && !wr.OrderNoParameter.Value.ToString().Equals(string.Empty))
                {
                    settings.CustomName = wr.OrderNoParameter.Value.ToString();
                }
            }
        }

	}
}
