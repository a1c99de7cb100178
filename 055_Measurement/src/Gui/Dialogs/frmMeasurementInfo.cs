using System;
using System.Drawing;
using System.Resources;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using Daltalix.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Gui
{
    /// <summary>
    /// Edits the measurement description (title, room, engineer...). The edits go to a copy;
    /// Settings gives the edited copy after Ok and the description as it was after Cancel.
    /// </summary>
    public class frmMeasurementInfo : Form
    {
        private readonly XmlElement original;
        private readonly XmlElement edited;
        private bool accepted;
        private readonly ResourceManager resourceManager;
        protected pParametersGUI pInfo;
        protected Button bOk;
        protected Button bCancel;

        public event ParameterChangedEventHandler ParameterEdited;

        public frmMeasurementInfo(XmlElement settings)
        {
            resourceManager = Loader.getLanguageResource();
            InitializeComponent();
            original = settings;
            edited = settings == null ? null : (XmlElement)settings.CloneNode(true);
            Text = resourceManager.GetString("MeasurementInfo");
            bOk.Text = resourceManager.GetString("Ok");
            bCancel.Text = resourceManager.GetString("Cancel");
            ArrayList gridData = new ArrayList();
            if (edited != null)
                gridData.Add(new SettingsGroupWrapper(edited));
            pInfo.GridData = gridData;
        }

        public XmlElement Settings
        {
            get { return accepted ? edited : original; }
        }

        private void pInfo_ParameterEdited(object sender, ParameterChangedEventArgs args)
        {
            if (ParameterEdited != null)
                ParameterEdited(this, args);
        }

        private void bOk_Click(object sender, EventArgs e)
        {
            accepted = true;
            Close();
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            accepted = false;
            Close();
        }

        private void InitializeComponent()
        {
            this.pInfo = new pParametersGUI();
            this.bOk = new Button();
            this.bCancel = new Button();
            this.SuspendLayout();
            this.pInfo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pInfo.Location = new Point(6, 6);
            this.pInfo.Name = "pInfo";
            this.pInfo.Size = new Size(324, 396);
            this.pInfo.TabIndex = 0;
            this.pInfo.ParameterEdited += new ParameterChangedEventHandler(this.pInfo_ParameterEdited);
            this.bOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.bOk.Location = new Point(174, 403);
            this.bOk.Name = "bOk";
            this.bOk.Size = new Size(75, 25);
            this.bOk.TabIndex = 1;
            this.bOk.Text = "Ok";
            this.bOk.Click += new EventHandler(this.bOk_Click);
            this.bCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.bCancel.Location = new Point(255, 403);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 25);
            this.bCancel.TabIndex = 2;
            this.bCancel.Text = "Cancel";
            this.bCancel.Click += new EventHandler(this.bCancel_Click);
            this.AcceptButton = this.bOk;
            this.CancelButton = this.bCancel;
            this.ClientSize = new Size(336, 437);
            this.Controls.Add(this.pInfo);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.Name = "frmMeasurementInfo";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
