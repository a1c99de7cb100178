/*
 * Shows a data table in an editable grid and lets the user copy the selection to the clipboard.
 * The FillTable overloads all end in the three-argument form, which stores the chart data, builds
 * column templates when none are given, loads the grid and sizes it. It hides the control when
 * there is no table. With a DataTablesView, the licence feature set chooses the flag passed to
 * GetColumnsFromDataTable, and one shared ValueEditBehavior is attached to the columns. A KeyDown
 * handler turns Ctrl+C into tab-separated text, but only while the plugin licence is valid.
 */
using System;
using CopyProtectorLib;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;

using System.Windows.Forms;
using SourceGrid2;
using SourceGrid2.Cells;
using SourceGrid2.DataModels;
using SourceGrid2.Cells.Virtual;
using System.Data;
using System.Drawing;

using Daltalix.Common;
using Daltalix.Measurement.Settings;

using Daltalix.Plugins;
namespace Daltalix.Measurement.Gui
{
    public class pTracesDataView : UserControl
    {
        #region Variable declaration
        /// <summary>
        /// String data model whose null values are turned off by the constructor.
        /// </summary>
        private readonly IDataModel validation = (IDataModel)SourceGrid2.Utility.CreateDataModel(typeof(string));

        /// <summary>
        /// Set by FillTable, even to null. The ChartDataInfos getter replaces null with an empty
        /// list.
        /// </summary>
        private ArrayList chartDataInfos = null;

        protected IMeasurement pluginRoot = null;

        private System.ComponentModel.IContainer components;
        /** Resource manager.*/
        protected
        ResourceManager resourceManager =
            Loader.getLanguageResource();
        private GridDataTable grid;

        #endregion

        /**
        Constructor
        */
        public pTracesDataView()
        {
            InitializeComponent();
            validation.AllowNull = false;
        }

        #region Property declaration

        /**
       Get/Set the pluginRoot.
       */
        public IMeasurement PluginRoot
        {
            set { pluginRoot = value; }
            get { return pluginRoot; }
        }

        /// <summary>
        /// Never returns null: it lazily creates and keeps an empty list when none was stored.
        /// </summary>
        public ArrayList ChartDataInfos
        {
            get
            {
                if (this.chartDataInfos == null)
                {
                    this.chartDataInfos = new ArrayList();
                }
                return this.chartDataInfos;
            }
        }
        #endregion


        /// <summary>
        /// Fill the table using a Daltalix.Common.DataTablesView object and the chart data.
        /// </summary>
        /// <param name="plots">Chart data</param>
        /// <param name="dataTable">Source object.</param>
        public void
                    FillTable(ArrayList plots, DataTablesView dataTable)
        {
            GridDataTable.CellColumnTemplate[] templateColumns = null;

            if ((dataTable) != null)
            {
                // A single behavior instance is shared by every column that gets one below.
                ValueEditBehavior p_oView = new ValueEditBehavior(this.grid.Rows.Grid, dataTable, this.pluginRoot);

                // Only the advanced feature set passes true to GetColumnsFromDataTable. A missing
                // plugin root or licence falls back to false.
                if (pluginRoot != null && pluginRoot.getLicence() != null
                    && pluginRoot.getLicence().FeatureSet == Licence.ADVANCED_FEATURESET)
                {
                    templateColumns = GridDataTable.GetColumnsFromDataTable(dataTable, true);
                }
                else
                {
                    templateColumns = GridDataTable.GetColumnsFromDataTable(dataTable, false);
                }

                if (templateColumns != null)
                {
                    // Starts at 1, so the first template column gets no ValueEditBehavior.
                    for (int i = 1; i < templateColumns.Length; i++)
                    {
                        ((CellVirtual)templateColumns[i]).Behaviors.Add(p_oView);
                    }
                }
            }

            // When dataTable is null, templateColumns is still null here and the three-argument
            // overload hides the control.
            FillTable(plots, dataTable, templateColumns);
        }

        /// <summary>
        /// Fill the table using a DataTable object and the chart data.
        /// </summary>
        /// <param name="plots">Chart data</param>
        /// <param name="dataTable">Source object.</param>
        public void FillTable(ArrayList plots, DataTable dataTable)
        {
            // Passing null templates makes the three-argument overload build default columns with
            // the false flag.
            FillTable(plots, dataTable, null);
        }

        /// <summary>
        /// Fill the table using a DataTable object, the chart data and some template columns.
        /// It uses template columns and col definitions!
        /// </summary>
        /// <param name="plots">Chart data</param>
        /// <param name="dataTable">Source object.</param>
        public void FillTable(ArrayList plots, DataTable dataTable, GridDataTable.CellColumnTemplate[] templateColumns)
        {
            // Plots are stored before the null check, so they are kept even when the control is
            // then hidden.
            this.chartDataInfos = plots;

            if (dataTable == null)
            {
                // The grid is not cleared, only hidden, so any earlier contents stay loaded.
                this.Visible = false;
                return;
            }

            if (templateColumns == null)
                templateColumns = GridDataTable.GetColumnsFromDataTable(dataTable, (bool)(false));

            this.grid.LoadDataSource(dataTable, GridDataTable.GridDataTableStyle.ColumnHeader, templateColumns);

            // Resizes the view after loading, keeping the grid's minimum auto-size height.
            this.grid.AutoSizeView(true, this.grid.AutoSizeMinHeight, 40);

            this.Visible = true;

        }

        /**
         * This method is called when some key is pressed.
         * At the moment is used for clipboard copy.
         */
        private void grid1_KeyDown(object sender,
                                KeyEventArgs e)
        {
            String rowData,
             headerData;

            RowInfo[] selectedRows;

            ICellVirtual[] compactCell;



            // Ctrl+C is handled here; the grid's SpecialKeys list Ctrl_V and Ctrl_X but not
            // Ctrl_C.
            if ((e.Control) &&
                 (e.KeyCode == Keys.C))
            {

                if (PluginRoot.IsLicenceValid())
                {

                    List<String> headerNames = grid.GetColumnsNames();
                    headerData = "";
                    foreach (String headerName in headerNames)
                    {
                        headerData += Data.CutDataSuffix(headerName) + "\t";
                    }
                    // Trim drops the trailing tab. For headers "A" and "B" the result is
                    // "A\tB\r\n".
                    headerData = headerData.Trim() + "\r\n";

                    rowData = "";
                    selectedRows = grid.Selection.SelectedRows;

                    for (int j = 0; j < selectedRows.Length; j++)
                    {

                        RowInfo row = selectedRows[j];

                        // Values are read per cell with the row's index and the cell's position in
                        // the row.
                        compactCell = row.GetCells();

                        for (int i = 0; i < compactCell.Length; i++)
                        {
                            rowData += compactCell[i].GetValue(
                                             new
                                            Position(row.Index, i)) + "\t";
                        }
                        // Trims the whole accumulated text, which removes this row's trailing tab,
                        // before adding the line break.
                        rowData = rowData.Trim() + "\r\n";

                    }
                    // Removes the final line break. Two selected rows with cells 1,2 and 3,4 give
                    // "1\t2\r\n3\t4". No selection leaves only the header line.
                    rowData = rowData.Trim();

                    Clipboard.SetText(headerData + rowData,
                                  TextDataFormat.Text);
                }
                else
                {
                    // The localized licence error is formatted with the plugin name.
                    Daltalix.Common.Messages.Error(string.Format(resourceManager.GetString("errLicenceMissing")
                                              , PluginRoot.getName()));
                }

            }
        }

        /**
        * Clear resources used.
        */
        protected override void Dispose(bool disposing)
        {
            // Owned components are disposed only on an explicit Dispose, not from a finalizer.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated
        /**
        Initialize Component.
        */
        private void InitializeComponent()
        {
            this.grid = new GridDataTable();
            this.SuspendLayout();
            // 
            // grid
            // 
            this.grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.grid.AutoSizeMinHeight = 10;
            this.grid.AutoSizeMinWidth = 10;
            this.grid.AutoStretchColumnsToFitWidth = false;
            this.grid.AutoStretchRowsToFitHeight = false;
            this.grid.ContextMenuStyle = SourceGrid2.ContextMenuStyle.None;
            this.grid.EnableDelete = true;
            this.grid.EnableEdit = true;
            this.grid.FocusStyle = SourceGrid2.FocusStyle.None;
            this.grid.GridToolTipActive = true;
            this.grid.Location = new System.Drawing.Point(0, 0);
            this.grid.Name = "grid1";
            this.grid.Size = new System.Drawing.Size(207, 317);
            this.grid.SpecialKeys = ((SourceGrid2.GridSpecialKeys)(((((((SourceGrid2.GridSpecialKeys.Ctrl_V | SourceGrid2.GridSpecialKeys.Ctrl_X)
                        | SourceGrid2.GridSpecialKeys.Arrows)
                        | SourceGrid2.GridSpecialKeys.Tab)
                        | SourceGrid2.GridSpecialKeys.PageDownUp)
                        | SourceGrid2.GridSpecialKeys.Enter)
                        | SourceGrid2.GridSpecialKeys.Escape)));
            this.grid.KeyDown += new System.Windows.Forms.KeyEventHandler(this.grid1_KeyDown);
            this.grid.TabIndex = 0;

            // 
            // pTracesDataView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(grid);
            this.Name = "TracesDataPanel";
            this.Size = new System.Drawing.Size(208, 328);
            this.ResumeLayout(false);
        }
        #endregion
}
}
