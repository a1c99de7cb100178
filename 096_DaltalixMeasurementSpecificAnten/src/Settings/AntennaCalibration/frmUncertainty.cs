/*
 * Displays antenna uncertainty data as charts, one per tab of a tab control. The list constructor
 * clears the designer's tabs and adds a new chart tab for each defined uncertainty, while the
 * three-argument constructor fills the designer's fixed tabs. Both go through Plot, which attaches
 * a renderer, draws, and titles the chart with the parameter string. InitializeComponent must run
 * first because it creates the tab control.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Daltalix.Measurement.Specific.AntennaCalibration.antennas;
using ZedGraph;
using Daltalix.Measurement.Gui.Charting;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Daltalix.Measurement.Specific.AntennaCalibration
{
	public class frmUncertainty : Form
	{
		private IContainer components;

		private TabControl tabControl1;

		private ChartTabPage tabAF;

		private ChartTabPage tabBalun;

		private ChartTabPage tabVswr;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public frmUncertainty(string title, List<AntennaUncertainty> uncertainties)
		{
			this.InitializeComponent();
			base.Text = title;
			// Removes the three designer tabs so only the list's entries appear.
			this.tabControl1.TabPages.Clear();
			foreach (AntennaUncertainty current in uncertainties)
			{
				// Undefined entries get no tab at all.
				if (!current.IsUndefined)
				{
					ChartTabPage chartTabPage = new ChartTabPage();
					this.tabControl1.TabPages.Add(chartTabPage);
					this.Plot(chartTabPage, current);
				}
			}
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public frmUncertainty(string title, AntennaUncertainty af, AntennaUncertainty balun, AntennaUncertainty vswr)
		{
            InitializeComponent();
            Text = title;
            Plot(tabAF, af);
            Plot(tabBalun, balun);
            Plot(tabVswr, vswr);
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Plot(ChartTabPage page, AntennaUncertainty unc)
		{
            if (page == null) return;
            // A null uncertainty removes its tab, so this form can show fewer than three tabs.
            if (unc == null)
            {
                this.tabControl1.TabPages.Remove(page);
                return;
            }
            UncertaintyRenderer renderer = new UncertaintyRenderer(unc);
            page.Chart.Renderer = renderer;
            page.Text = unc.Name;
            renderer.DrawChart();
            page.Chart.GraphPane.Title.Text = unc.GetParametersString();
            page.Visible = true;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabAF = new Daltalix.Measurement.Gui.Charting.ChartTabPage();
            this.tabBalun = new Daltalix.Measurement.Gui.Charting.ChartTabPage();
            this.tabVswr = new Daltalix.Measurement.Gui.Charting.ChartTabPage();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout(); this.tabControl1.Controls.Add(this.tabAF);
            this.tabControl1.Controls.Add(this.tabBalun);
            this.tabControl1.Controls.Add(this.tabVswr);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(560, 339);
            this.tabControl1.TabIndex = 0;
            // 
            // tabAF
            // 
            this.tabAF.Location = new System.Drawing.Point(4, 22);
            this.tabAF.Name = "tabAF";
            this.tabAF.Padding = new System.Windows.Forms.Padding(3);
            this.tabAF.Size = new System.Drawing.Size(552, 313);
            this.tabAF.TabIndex = 0;
            this.tabAF.Text = "tabPage1";
            this.tabAF.UseVisualStyleBackColor = true;
            // 
            // tabBalun
            // 
            this.tabBalun.Location = new System.Drawing.Point(4, 22);
            this.tabBalun.Name = "tabBalun";
            this.tabBalun.Padding = new System.Windows.Forms.Padding(3);
            this.tabBalun.Size = new System.Drawing.Size(552, 313);
            this.tabBalun.TabIndex = 1;
            this.tabBalun.Text = "tabPage2";
            this.tabBalun.UseVisualStyleBackColor = true;
            // 
            // tabVswr
            // 
            this.tabVswr.Location = new System.Drawing.Point(4, 22);
            this.tabVswr.Name = "tabVswr";
            this.tabVswr.Size = new System.Drawing.Size(552, 313);
            this.tabVswr.TabIndex = 2;
            this.tabVswr.Text = "tabPage1";
            this.tabVswr.UseVisualStyleBackColor = true;
            // 
            // frmUncertainty
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 339);
            this.Controls.Add(this.tabControl1);
            this.Name = "frmUncertainty";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "frmUncertainty";
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false); }

	}
}
