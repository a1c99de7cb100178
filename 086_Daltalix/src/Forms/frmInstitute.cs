using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Plugins;

namespace Daltalix
{
    /// <summary>
    /// Institute and certifier written into the application properties (appprops.dat).
    /// </summary>
    public class frmInstitute : Form
    {
        private readonly BaseApplicationProperties properties;
        private readonly ResourceManager resourceManager;
        private Label lInstitute;
        private TextBox tbInstitute;
        private Label lCertifier;
        private TextBox tbCertifier;
        private Button bOk;
        private Button bCancel;

        public frmInstitute(BaseApplicationProperties properties)
        {
            this.properties = properties;
            InitializeComponent();
            resourceManager = Loader.getLanguageResource();
            Text = resourceManager.GetString("Institute").TrimEnd('.');
            lInstitute.Text = resourceManager.GetString("Institute").TrimEnd('.');
            lCertifier.Text = resourceManager.GetString("Certifier");
            bOk.Text = resourceManager.GetString("Ok");
            bCancel.Text = resourceManager.GetString("Cancel");
            tbInstitute.Text = properties.Institute;
            tbCertifier.Text = properties.Certifier;
        }

        private void InitializeComponent()
        {
            lInstitute = new Label();
            tbInstitute = new TextBox();
            lCertifier = new Label();
            tbCertifier = new TextBox();
            bOk = new Button();
            bCancel = new Button();
            SuspendLayout();

            lInstitute.Location = new Point(12, 15);
            lInstitute.Size = new Size(90, 20);
            tbInstitute.Location = new Point(108, 12);
            tbInstitute.Size = new Size(240, 20);
            tbInstitute.Name = "tbInstitute";

            lCertifier.Location = new Point(12, 43);
            lCertifier.Size = new Size(90, 20);
            tbCertifier.Location = new Point(108, 40);
            tbCertifier.Size = new Size(240, 20);
            tbCertifier.Name = "tbCertifier";

            bOk.Location = new Point(192, 72);
            bOk.Size = new Size(75, 23);
            bOk.Name = "bOk";
            bOk.Click += new EventHandler(OnOkClick);

            bCancel.DialogResult = DialogResult.Cancel;
            bCancel.Location = new Point(273, 72);
            bCancel.Size = new Size(75, 23);
            bCancel.Name = "bCancel";

            AcceptButton = bOk;
            CancelButton = bCancel;
            ClientSize = new Size(360, 107);
            Controls.Add(lInstitute);
            Controls.Add(tbInstitute);
            Controls.Add(lCertifier);
            Controls.Add(tbCertifier);
            Controls.Add(bOk);
            Controls.Add(bCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmInstitute";
            ResumeLayout(false);
        }

        private void OnOkClick(object sender, EventArgs e)
        {
            properties.Institute = tbInstitute.Text;
            properties.Certifier = tbCertifier.Text;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
