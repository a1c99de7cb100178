namespace Daltalix.Measurement.Specific.AntennaCalibration
{
	partial class pAFMeasurementSettings
	{
		private void InitializeComponent()
		{
			this.SuspendLayout();
			//
			// pAFMeasurementSettings
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "pAFMeasurementSettings";
			this.ResumeLayout(false);
		}
	}
}
