/*
 * Resizes the inherited measurement-info dialog to a 324x396 panel and a 336x437 client area, with
 * the OK and Cancel buttons placed at y=403.
 */
namespace Daltalix.Measurement.Specific.AntennaCalibration
{
    public class frmMeasurementInfo : Daltalix.Measurement.Gui.frmMeasurementInfo
	{
        public frmMeasurementInfo(System.Xml.XmlElement settings)
            : base(settings)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // pInfo
            // 
            this.pInfo.Size = new System.Drawing.Size(324, 396);
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(174, 403);
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(255, 403);
            // 
            // frmMeasurementInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(336, 437);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "frmMeasurementInfo";
            this.ResumeLayout(false);

        }


	}
}
