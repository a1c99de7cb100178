using System;
using System.Drawing;
using System.Windows.Forms;
using Daltalix.Common;

namespace Daltalix.Measurement.Gui
{
    /// <summary>
    /// Asks for the smoothing factor of the traces to smooth.
    /// </summary>
    public class frmSmoothing : Form
    {
        private Label lFactor;
        private NumericUpDown nFactor;
        private Button bOk;
        private Button bCancel;
        private bool inputApproved;

        public frmSmoothing()
        {
            InitializeComponent();
            System.Resources.ResourceManager rm = Loader.getLanguageResource();
            Text = rm.GetString("Smoothing");
            bOk.Text = rm.GetString("Ok");
            bCancel.Text = rm.GetString("Cancel");
        }

        /// <summary>
        /// The user closed the dialog with Ok.
        /// </summary>
        public bool InputApproved
        {
            get { return inputApproved; }
        }

        public double Factor
        {
            get { return (double)nFactor.Value; }
        }

        private void bOk_Click(object sender, EventArgs e)
        {
            inputApproved = true;
            Close();
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            inputApproved = false;
            Close();
        }

        private void InitializeComponent()
        {
            this.lFactor = new Label();
            this.nFactor = new NumericUpDown();
            this.bOk = new Button();
            this.bCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.nFactor)).BeginInit();
            this.SuspendLayout();
            this.lFactor.Location = new Point(8, 12);
            this.lFactor.Name = "lFactor";
            this.lFactor.Size = new Size(80, 20);
            this.lFactor.Text = "Factor";
            this.nFactor.DecimalPlaces = 2;
            this.nFactor.Increment = 0.05m;
            this.nFactor.Maximum = 1m;
            this.nFactor.Minimum = 0m;
            this.nFactor.Value = 0.5m;
            this.nFactor.Location = new Point(92, 10);
            this.nFactor.Name = "nFactor";
            this.nFactor.Size = new Size(80, 20);
            this.nFactor.TabIndex = 0;
            this.bOk.Location = new Point(16, 44);
            this.bOk.Name = "bOk";
            this.bOk.Size = new Size(75, 25);
            this.bOk.TabIndex = 1;
            this.bOk.Text = "Ok";
            this.bOk.Click += new EventHandler(this.bOk_Click);
            this.bCancel.Location = new Point(97, 44);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 25);
            this.bCancel.TabIndex = 2;
            this.bCancel.Text = "Cancel";
            this.bCancel.Click += new EventHandler(this.bCancel_Click);
            this.AcceptButton = this.bOk;
            this.CancelButton = this.bCancel;
            this.ClientSize = new Size(188, 78);
            this.Controls.Add(this.lFactor);
            this.Controls.Add(this.nFactor);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "frmSmoothing";
            this.StartPosition = FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this.nFactor)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
