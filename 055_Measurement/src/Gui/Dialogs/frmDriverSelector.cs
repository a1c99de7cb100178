using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Hardware.Common;

namespace Daltalix.Measurement.Gui
{
    /// <summary>
    /// Lets the user choose one of the drivers that fit a detected device.
    /// </summary>
    public class frmDriverSelector : Form
    {
        private readonly List<DriverInfo> drivers;
        private ListBox lbDrivers;
        private Button bOk;
        private Button bCancel;

        public frmDriverSelector(List<DriverInfo> drivers)
        {
            this.drivers = drivers;
            InitializeComponent();
            System.Resources.ResourceManager rm = Loader.getLanguageResource();
            bOk.Text = rm.GetString("Ok");
            bCancel.Text = rm.GetString("Cancel");
            foreach (DriverInfo driver in drivers)
                lbDrivers.Items.Add(driver.Name + "  (" + driver.Manufacturer + " " + driver.Model + ", " + driver.DeviceType + ")");
            if (lbDrivers.Items.Count > 0)
                lbDrivers.SelectedIndex = 0;
        }

        /// <summary>
        /// The chosen driver; null after Cancel.
        /// </summary>
        public DriverInfo SelectedDriver
        {
            get
            {
                if (DialogResult != DialogResult.OK || lbDrivers.SelectedIndex < 0)
                    return null;
                return drivers[lbDrivers.SelectedIndex];
            }
        }

        private void InitializeComponent()
        {
            this.lbDrivers = new ListBox();
            this.bOk = new Button();
            this.bCancel = new Button();
            this.SuspendLayout();
            this.lbDrivers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lbDrivers.Location = new Point(8, 8);
            this.lbDrivers.Name = "lbDrivers";
            this.lbDrivers.Size = new Size(376, 160);
            this.lbDrivers.TabIndex = 0;
            this.lbDrivers.DoubleClick += delegate { DialogResult = DialogResult.OK; };
            this.bOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.bOk.DialogResult = DialogResult.OK;
            this.bOk.Location = new Point(228, 176);
            this.bOk.Name = "bOk";
            this.bOk.Size = new Size(75, 25);
            this.bOk.TabIndex = 1;
            this.bOk.Text = "Ok";
            this.bCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.bCancel.DialogResult = DialogResult.Cancel;
            this.bCancel.Location = new Point(309, 176);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 25);
            this.bCancel.TabIndex = 2;
            this.bCancel.Text = "Cancel";
            this.AcceptButton = this.bOk;
            this.CancelButton = this.bCancel;
            this.ClientSize = new Size(392, 209);
            this.Controls.Add(this.lbDrivers);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "frmDriverSelector";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Driver";
            this.ResumeLayout(false);
        }
    }
}
