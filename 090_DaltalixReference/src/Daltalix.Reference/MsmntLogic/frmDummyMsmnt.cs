using System;
using System.Resources;
using System.Windows.Forms;
using Daltalix.Common;

namespace Daltalix.Measurement.MsmntLogic
{
   /// <summary>
   /// Asks for the values the Demo receiver answers: their mean value, their deviation from it and whether they are random.
   /// </summary>
   public class frmDummyMsmnt : frmBaseDialog
   {
      private readonly NumericUpDown nudMeanValue = new NumericUpDown();
      private readonly NumericUpDown nudDeviation = new NumericUpDown();
      private readonly CheckBox chkRandomData = new CheckBox();
      private readonly Button btnOk = new Button();
      private readonly Button btnCancel = new Button();

      public frmDummyMsmnt()
      {
         ResourceManager resourceManager = Loader.getLanguageResource();

         this.FormBorderStyle = FormBorderStyle.FixedDialog;
         this.StartPosition = FormStartPosition.CenterScreen;
         this.MaximizeBox = this.MinimizeBox = false;
         this.ClientSize = new System.Drawing.Size(280, 130);

         Label lblMeanValue = new Label { Text = resourceManager.GetString("MeanValue") + " [dB]", Left = 12, Top = 14, Width = 120 };
         this.nudMeanValue.SetBounds(140, 12, 125, 20);
         this.nudMeanValue.DecimalPlaces = 2;
         this.nudMeanValue.Minimum = -200m;
         this.nudMeanValue.Maximum = 200m;

         Label lblDeviation = new Label { Text = resourceManager.GetString("Deviation") + " [dB]", Left = 12, Top = 40, Width = 120 };
         this.nudDeviation.SetBounds(140, 38, 125, 20);
         this.nudDeviation.DecimalPlaces = 2;
         this.nudDeviation.Maximum = 100m;

         this.chkRandomData.Text = resourceManager.GetString("RandomData");
         this.chkRandomData.SetBounds(12, 64, 250, 20);
         this.chkRandomData.Checked = true;

         this.btnOk.Text = resourceManager.GetString("Ok");
         this.btnOk.SetBounds(109, 96, 75, 25);
         this.btnOk.DialogResult = DialogResult.OK;
         this.btnCancel.Text = resourceManager.GetString("Cancel");
         this.btnCancel.SetBounds(190, 96, 75, 25);
         this.btnCancel.DialogResult = DialogResult.Cancel;

         this.Controls.AddRange(new Control[] { lblMeanValue, this.nudMeanValue, lblDeviation, this.nudDeviation,
            this.chkRandomData, this.btnOk, this.btnCancel });
         this.AcceptButton = this.btnOk;
         this.CancelButton = this.btnCancel;
      }

      public double MeanValue
      {
         get { return (double)this.nudMeanValue.Value; }
         set { this.nudMeanValue.Value = Math.Max(this.nudMeanValue.Minimum, Math.Min(this.nudMeanValue.Maximum, (decimal)value)); }
      }

      public double Deviation
      {
         get { return (double)this.nudDeviation.Value; }
         set { this.nudDeviation.Value = Math.Max(this.nudDeviation.Minimum, Math.Min(this.nudDeviation.Maximum, (decimal)value)); }
      }

      public bool RandomData
      {
         get { return this.chkRandomData.Checked; }
         set { this.chkRandomData.Checked = value; }
      }

      /// <summary>True when the values were confirmed (OK), false when the measurement is not to start.</summary>
      public bool ValueSet
      {
         get { return this.DialogResult == DialogResult.OK; }
      }
   }
}
