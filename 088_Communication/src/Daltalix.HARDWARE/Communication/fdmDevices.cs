/*
 * Shows the devices found by HardwareWorker in a SourceGrid2 grid, with a checkbox per row, and
 * returns only the checked ones. Setting Devices, directly or through DetectDevices, stores the
 * list and rebuilds the grid through UpdateUI and UpdateGrid. Reading Devices walks the grid rows
 * and maps each checked row back to the stored list by position, so the row order must stay the
 * same as in m_Devices.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using System.Collections.Generic;
using Daltalix.Common;

namespace Daltalix.Hardware.Communication
{
    /// <summary>
    /// Form used to determine the list of attached devices.
    /// </summary>
    public class frmDevicesNew : Form
    {
        /// <summary>
        /// Full, unfiltered list; grid row r + 1 shows element r.
        /// </summary>
        private List<DeviceInfo> m_Devices;
        private readonly SourceGrid2.VisualModels.Common m_HeaderView;
        private readonly SourceGrid2.VisualModels.Common m_ViewData;
        protected ResourceManager resourceManager;
        private System.ComponentModel.IContainer components;
        private SourceGrid2.Grid listDevices;
        private System.Windows.Forms.ColumnHeader HVactionID;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bRefresh;
        private System.Windows.Forms.ColumnHeader HVdescription;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;

        /// <summary>
        /// Initializes a new instance of the frmDevicesNew class.
        /// </summary>
        public frmDevicesNew()
        {
            // Loaded first because UpdateUI, called at the end of the constructor, reads localized
            // texts from it.
            resourceManager = Loader.getLanguageResource();

            InitializeComponent();

            m_Devices = new List<DeviceInfo>();

            this.m_HeaderView = new SourceGrid2.VisualModels.Common(false);
            this.m_HeaderView.BackColor = GUIColors.TableHeaderColor;
            this.m_HeaderView.ForeColor = GUIColors.TableHeaderFontColor;
            this.m_HeaderView.Font = new System.Drawing.Font(this.Font.FontFamily, this.Font.Size, System.Drawing.FontStyle.Bold);
            this.m_HeaderView.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            // Focus colors match the normal colors so a focused header cell looks the same as an
            // unfocused one.
            this.m_HeaderView.FocusBackColor = this.m_HeaderView.BackColor;
            this.m_HeaderView.FocusForeColor = this.m_HeaderView.ForeColor;

            this.m_ViewData = new SourceGrid2.VisualModels.Common(false);
            this.m_ViewData.BackColor = System.Drawing.Color.White;
            this.m_ViewData.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;

            // Runs last because UpdateGrid needs both view models; with the empty list the grid
            // gets only its header row.
            UpdateUI();
        }

        /// <summary>
        /// Gets or sets the List of <see cref="DeviceInfo"/> object that describe the attached devices.
        /// </summary>
        public List<DeviceInfo> Devices
        {
            // Returns a new list holding only the checked devices, not m_Devices itself.
            get { return GetSelectedDevices(m_Devices); }
            set
            {
                // Null becomes an empty list, so the grid shows just the header row and the getter
                // returns an empty list.
                if (value == null) m_Devices = new List<DeviceInfo>();
                else m_Devices = value;
                UpdateUI();
            }
        }

        private List<DeviceInfo> GetSelectedDevices(List<DeviceInfo> allDevices)
        {
            List<DeviceInfo> l = new List<DeviceInfo>();

            if (allDevices != null)
            {
                // Row 0 is the header, so data rows start at 1 and row r maps to allDevices[r -
                // 1]. For example, with 3 devices RowsCount is 4, and checking rows 1 and 3
                // returns allDevices[0] and allDevices[2].
                for (int r = 1; r < this.listDevices.RowsCount; r++)
                {
                    // Assumes column 0 holds the checkbox cell that UpdateGrid creates, whose
                    // value is a bool.
                    bool selected = (bool)((SourceGrid2.Cells.Real.Cell)this.listDevices[r, 0]).Value;
                    if (selected)
                    {
                        l.Add(allDevices[r - 1]);
                    }
                }                
            }
            return l;
        }

        private void UpdateGrid(List<DeviceInfo> Devices)
        {
            // Clears all existing cells before the grid is resized for the new list.
            this.listDevices.Redim(0, 0);

            if (Devices != null)
            {
                int r = 0;
                // One header row plus one row per device; the six columns are the checkbox,
                // manufacturer, model, version, interface and address.
                this.listDevices.Redim(Devices.Count + 1, 6);

                this.listDevices[r, 0] = new SourceGrid2.Cells.Real.Cell("", null, this.m_HeaderView);
                this.listDevices[r, 1] = new SourceGrid2.Cells.Real.Cell(resourceManager.GetString("Manufacturer"), null, this.m_HeaderView);
                this.listDevices[r, 2] = new SourceGrid2.Cells.Real.Cell(resourceManager.GetString("Model"), null, this.m_HeaderView);
                this.listDevices[r, 3] = new SourceGrid2.Cells.Real.Cell(resourceManager.GetString("Version"), null, this.m_HeaderView);
                this.listDevices[r, 4] = new SourceGrid2.Cells.Real.Cell(resourceManager.GetString("Interface"), null, this.m_HeaderView);
                // The post-increment in the last column moves r to the next row once the current
                // row is filled.
                this.listDevices[r++, 5] = new SourceGrid2.Cells.Real.Cell(resourceManager.GetString("Address"), null, this.m_HeaderView);

                foreach (DeviceInfo info in Devices)
                {
                    // Every device starts checked, so if the user changes nothing the getter
                    // returns the whole list.
                    this.listDevices[r, 0] = new SourceGrid2.Cells.Real.CheckBox(true);

                    this.listDevices[r, 1] = new SourceGrid2.Cells.Real.Cell(info.Manufacturer, null, this.m_ViewData);
                    this.listDevices[r, 2] = new SourceGrid2.Cells.Real.Cell(info.Model, null, this.m_ViewData);
                    this.listDevices[r, 3] = new SourceGrid2.Cells.Real.Cell(info.Version, null, this.m_ViewData);
                    this.listDevices[r, 4] = new SourceGrid2.Cells.Real.Cell(info.Interface, null, this.m_ViewData);
                    this.listDevices[r++, 5] = new SourceGrid2.Cells.Real.Cell(info.Address, null, this.m_ViewData);
                }
                // Columns are sized to their content first and then stretched to fill the grid
                // width.
                this.listDevices.AutoSizeAll();
                this.listDevices.AutoStretchColumnsToFitWidth = true;
                this.listDevices.StretchColumnsToFitWidth();
            }
        }

        /// <summary>
        /// Updates the UI components
        /// </summary>
        public void UpdateUI()
        {
            this.bOk.Text = resourceManager.GetString("Ok");
            this.bRefresh.Text = resourceManager.GetString("Refresh");
            this.Text = resourceManager.GetString("Devices");
            UpdateGrid(m_Devices);
        }

        private void bOk_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void bRefresh_Click(object sender, EventArgs e)
        {
            // Rebuilds the grid, so any earlier checkbox choices are lost and every row is checked
            // again.
            DetectDevices();
        }

        /// <summary>
        /// Attempts to detect all currently attached devices,
        /// </summary>
        public List<DeviceInfo> DetectDevices()
        {
            // The setter rebuilds the grid with every row checked, so reading Devices right
            // afterwards returns the whole new list.
            Devices = HardwareWorker.SearchForDevices();
            return Devices;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the grid to fill the form above the buttons, with Refresh anchored bottom-left
        /// and Ok bottom-right; the placeholder texts set here are replaced by UpdateUI.
        /// </summary>
        private void InitializeComponent()
        {
            this.listDevices = new SourceGrid2.Grid();
            this.HVactionID = new System.Windows.Forms.ColumnHeader();
            this.HVdescription = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.bOk = new System.Windows.Forms.Button();
            this.bRefresh = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listDevices
            // 
            this.listDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listDevices.Location = new System.Drawing.Point(-1, -2);
            this.listDevices.Name = "listDevices";
            this.listDevices.Size = new System.Drawing.Size(396, 124);
            this.listDevices.TabIndex = 0;
            this.listDevices.AutoStretchColumnsToFitWidth = false;
            this.listDevices.AutoStretchRowsToFitHeight = false;
            this.listDevices.CustomSort = false;
            this.listDevices.FocusStyle = SourceGrid2.FocusStyle.None;

            //
            // HVdescription
            //
            this.HVdescription.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // columnHeader3
            //
            this.columnHeader3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // columnHeader4
            //
            this.columnHeader4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            //
            // columnHeader5
            //
            this.columnHeader5.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;

            //
            // bOk
            //
            this.bOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bOk.Location = new System.Drawing.Point(308, 131);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(75, 23);
            this.bOk.TabIndex = 1;
            this.bOk.Text = "close";
            this.bOk.UseVisualStyleBackColor = true;
            this.bOk.Click += new System.EventHandler(this.bOk_Click);

            //
            // bRefresh
            //
            this.bRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.bRefresh.Location = new System.Drawing.Point(12, 131);
            this.bRefresh.Name = "bRefresh";
            this.bRefresh.Size = new System.Drawing.Size(75, 23);
            this.bRefresh.TabIndex = 2;
            this.bRefresh.Text = "refresh";
            this.bRefresh.UseVisualStyleBackColor = true;
            this.bRefresh.Click += new System.EventHandler(this.bRefresh_Click);

            //
            // frmDevices
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(395, 163);
            this.Controls.Add(this.bRefresh);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.listDevices);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "frmDevices";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "devices";
            this.ResumeLayout(false);
        }

    }
}
