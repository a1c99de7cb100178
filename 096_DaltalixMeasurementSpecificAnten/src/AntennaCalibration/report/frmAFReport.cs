/*
 * Dialog for choosing which antenna factors go into a report. The constructor builds the controls,
 * hides the AF2 and AF3 boxes for ANT2, and then applies localized button text. OK gathers the
 * ticked boxes into an index list and Cancel sets that list to null. Callers read AntennaIndexes
 * after the form closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Collections.Generic;


using Daltalix.Common;
using Daltalix.Measurement.Report;

namespace Daltalix.Measurement.Specific.AntennaCalibration.report {
    public class frmAFReport : Form{

        protected ResourceManager resourceManager;

        List<int> antennasIndexes;


        public enum ANTENNAS
        {
            ANT2 = 0,ANT3
        };

        private ANTENNAS antennaType;

        private IContainer components = null;
        private Button btnOK;
        private Button btnCancel;
        private CheckBox antennaF1;
        private CheckBox antennaF2;
        private CheckBox antennaF3;
        private GroupBox groupBox1;


        public frmAFReport(ANTENNAS antennas) {    
            InitializeComponent();
            antennaType = antennas; 
            if(ANTENNAS.ANT2 == antennas)
            {
                antennaF2.Visible = false;
                antennaF3.Visible = false;
            }
            // The resource manager must be loaded before UpdateUI runs, because UpdateUI reads it.
            resourceManager = Loader.getLanguageResource();
            UpdateUI();           
        }

        public void UpdateUI() {
            this.Text = "Create Antenna Factor Report";
            btnOK.Text = resourceManager.GetString("Ok");
            btnCancel.Text = resourceManager.GetString("Cancel");
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The indexes follow box order. For example, ticking AF1 and AF3 gives [0, 2]. With no
            // box ticked the list is empty, not null.
            antennasIndexes = new List<int>();
            if (antennaF1.Checked)
            {
                antennasIndexes.Add(0);
            }
            if (antennaF2.Checked)
            {
                antennasIndexes.Add(1);
            }
            if (antennaF3.Checked)
            {
                antennasIndexes.Add(2);
            }
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            // Null lets callers tell a cancel apart from an empty selection.
            this.antennasIndexes = null;
            this.Close();
        }

        /// <summary>
        /// Stays null until OK is clicked.
        /// </summary>
        public List<int> AntennaIndexes {
            get { return this.antennasIndexes; }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.antennaF1 = new CheckBox();
            this.antennaF2 = new CheckBox();
            this.antennaF3 = new CheckBox();
            this.groupBox1 = new GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Location = new Point(5, 104);
            this.btnOK.Name = "bOk";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "ok";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(86, 104);
            this.btnCancel.Name = "bCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // antennaF1
            // 
            this.antennaF1.AutoSize = true;
            this.antennaF1.Checked = true;
            this.antennaF1.Location = new Point(24, 19);
            this.antennaF1.Name = "rAF1";
            this.antennaF1.Size = new Size(44, 17);
            this.antennaF1.TabIndex = 2;
            this.antennaF1.TabStop = true;
            this.antennaF1.Text = "AF1";
            this.antennaF1.UseVisualStyleBackColor = true;
            // 
            // antennaF2
            // 
            this.antennaF2.AutoSize = true;
            this.antennaF2.Location = new Point(24, 42);
            this.antennaF2.Name = "rAF2";
            this.antennaF2.Size = new Size(44, 17);
            this.antennaF2.TabIndex = 2;
            this.antennaF2.Text = "AF2";
            this.antennaF2.UseVisualStyleBackColor = true;
            // 
            // antennaF3
            // 
            this.antennaF3.AutoSize = true;
            this.antennaF3.Location = new Point(24, 65);
            this.antennaF3.Name = "rAF3";
            this.antennaF3.Size = new Size(44, 17);
            this.antennaF3.TabIndex = 2;
            this.antennaF3.Text = "AF3";
            this.antennaF3.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.antennaF1);
            this.groupBox1.Controls.Add(this.antennaF3);
            this.groupBox1.Controls.Add(this.antennaF2);
            this.groupBox1.Location = new Point(5, 9);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(156, 89);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Choose Antenna Factor";
            // 
            // frmAFReport
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(167, 132);
            this.ControlBox = false;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "frmAFReport";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "frmAFReport";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
