using System;
using System.Globalization;
using System.Windows.Forms;

namespace Daltalix.Measurement.Common.Algorithms
{
    /// <summary>
    /// Asks for the smoothing factor (in % of the frequency span) that Smoothing.compute applies to the selected traces
    /// </summary>
    public class frmSmoothing : Form
    {
        private readonly NumericUpDown nudFactor = new NumericUpDown();
        private readonly Button btnOk = new Button();
        private readonly Button btnCancel = new Button();

        public double Factor { get; private set; }

        public bool InputApproved { get; private set; }

        public frmSmoothing()
        {
            System.Resources.ResourceManager rm = Daltalix.Common.Loader.getLanguageResource();
            Text = rm.GetString("Smoothing");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new System.Drawing.Size(260, 90);

            Label lblFactor = new Label { Text = "Factor", Left = 12, Top = 16, Width = 80 };
            nudFactor.SetBounds(100, 12, 140, 20);
            nudFactor.DecimalPlaces = 2;
            nudFactor.Minimum = 0.01m;
            nudFactor.Maximum = 100m;
            nudFactor.Increment = 0.1m;
            nudFactor.Value = 1m;

            btnOk.Text = rm.GetString("Ok");
            btnOk.SetBounds(84, 52, 75, 25);
            btnOk.Click += delegate
            {
                Factor = Convert.ToDouble(nudFactor.Value, CultureInfo.InvariantCulture);
                InputApproved = true;
                Close();
            };
            btnCancel.Text = rm.GetString("Cancel");
            btnCancel.SetBounds(165, 52, 75, 25);
            btnCancel.Click += delegate { Close(); };

            Controls.AddRange(new Control[] { lblFactor, nudFactor, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }
    }
}
