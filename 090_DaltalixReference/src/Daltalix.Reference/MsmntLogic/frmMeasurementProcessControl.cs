using System.Resources;
using System.Windows.Forms;
using Daltalix.Common;

namespace Daltalix.Measurement.MsmntLogic
{
   /// <summary>
   /// Shown when a height scan is stopped: continue it, stop it and accept the data measured so far, or stop it and discard them.
   /// </summary>
   public class frmMeasurementProcessControl : frmBaseDialog
   {
      private readonly Button btnContinue = new Button();
      private readonly Button btnAccept = new Button();
      private readonly Button btnDiscard = new Button();

      public frmMeasurementProcessControl()
      {
         ResourceManager resourceManager = Loader.getLanguageResource();

         this.Text = resourceManager.GetString("HeightScan");
         this.FormBorderStyle = FormBorderStyle.FixedDialog;
         this.StartPosition = FormStartPosition.CenterScreen;
         this.MaximizeBox = this.MinimizeBox = false;
         this.ClientSize = new System.Drawing.Size(360, 110);

         Label lblQuestion = new Label { Text = resourceManager.GetString("infoHeightScanStopped"), Left = 12, Top = 12, Width = 336, Height = 48 };

         this.btnContinue.Text = resourceManager.GetString("Continue");
         this.btnContinue.SetBounds(12, 72, 106, 25);
         this.btnContinue.DialogResult = DialogResult.Cancel;
         this.btnAccept.Text = resourceManager.GetString("AcceptData");
         this.btnAccept.SetBounds(127, 72, 106, 25);
         this.btnAccept.DialogResult = DialogResult.Yes;
         this.btnDiscard.Text = resourceManager.GetString("Discard");
         this.btnDiscard.SetBounds(242, 72, 106, 25);
         this.btnDiscard.DialogResult = DialogResult.No;

         this.Controls.AddRange(new Control[] { lblQuestion, this.btnContinue, this.btnAccept, this.btnDiscard });
         this.CancelButton = this.btnContinue;
      }

      /// <summary>Offers accepting the data measured so far (too few heights give no usable scan).</summary>
      public bool EnableAcceptButton
      {
         get { return this.btnAccept.Enabled; }
         set { this.btnAccept.Enabled = value; }
      }

      /// <summary>True when the measurement is to stop (accepting or discarding its data), false when it continues.</summary>
      public bool StopMeasurement
      {
         get { return this.AcceptMeasuredData || this.DialogResult == DialogResult.No; }
      }

      /// <summary>True when the measurement stops and the data measured so far are kept.</summary>
      public bool AcceptMeasuredData
      {
         get { return this.DialogResult == DialogResult.Yes && this.btnAccept.Enabled; }
      }
   }
}
