/*
 * Shows chart trace data in a SourceGrid2 table and copies selected rows to the clipboard as
 * tab-separated text. FillTable takes the traces and a data table, captions the columns after the
 * first with each trace's PosName, loads the grid and shows the control, or hides the control when
 * no table is given. The DataTablesView overload first builds column templates chosen by the
 * licence feature set and adds an edit behavior to them. Ctrl+C needs PluginRoot to be set first,
 * because the copy handler checks its licence.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Measurement.Common;
using Daltalix.Plugins;
using Daltalix.Measurement.Settings;
using SourceGrid2;
using SourceGrid2.DataModels;

using SourceLibrary.ComponentModel.Validator;


namespace Daltalix.Measurement.Gui.Charting
{
    public class pTracesDataView : System.Windows.Forms.UserControl
    {
        private readonly IDataModel columnValidatorB;
        private IContainer components = null;
        /// <summary>
        /// Trace list whose order matches data columns 1 and up; FillTable replaces it, and
        /// ChartDataInfos creates an empty list while it is null.
        /// </summary>
        private List<ChartDataInfo> traces;
        /// <summary>
        /// Grid created in InitializeComponent; the FillTable parameters of the same name hide it,
        /// so the grid is reached through this.dataTable.
        /// </summary>
        private GridDataTable dataTable;
        protected IMeasurement pluginRoot;
        protected System.Resources.ResourceManager resourceManager;
        
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public pTracesDataView()
        {
            InitializeComponent();
            // Supplies the localized text for the missing-licence error shown on copy.
            resourceManager = Daltalix.Common.Loader.getLanguageResource();

            columnValidatorB = SourceGrid2.Utility.CreateDataModel(typeof(string));

            ((IValidator)columnValidatorB).AllowNull = false;
        }
        #endregion

        #region Properties


        public IMeasurement PluginRoot
        {
            get
            {
                return pluginRoot;
            }
            set
            {
                pluginRoot = value;
            }
        }

        /// <summary>
        /// Gets data set
        /// </summary>
        public List< ChartDataInfo > ChartDataInfos
        {
            get
            {
                if (traces == null)
                {
                    traces = new List<ChartDataInfo >();
                }

                return traces;
            }
        }
        #endregion

        #region Methods
        
        /// <summary>
        /// Adds the table with data to the view
        /// </summary>
        public void FillTable(List< ChartDataInfo > plots, Daltalix.Common.DataTablesView dataTable)
        {
            GridDataTable.CellColumnTemplate[] columns = null;

            if (dataTable != null)
            {
                // One behavior instance is shared by every column it is added to, and it uses the
                // grid built in InitializeComponent.
                ValueEditBehavior invalidateEventHandler = new ValueEditBehavior(this.dataTable.Rows.Grid, dataTable, pluginRoot);

                // Advanced templates are requested only when pluginRoot and its licence both exist
                // and the feature set is ADVANCED_FEATURESET; otherwise false is passed.
                columns = GridDataTable.GetColumnsFromDataTable(dataTable, pluginRoot != null && pluginRoot.getLicence() != null && pluginRoot.getLicence().FeatureSet == CopyProtectorLib.Licence.ADVANCED_FEATURESET);

                if (columns != null)
                {
                    // Column 0 gets no edit behavior, matching the caption loop in the third
                    // overload, which also starts at column 1.
                    for (int i = 1; i < columns.Length; i++)
                    {
                        columns[i].Behaviors.Add(invalidateEventHandler);
                    }
                }
            }

            // With a null table, columns stays null and the call below hides the control.
            FillTable(plots, dataTable, columns);
        }
        /// <summary>
        /// Adds the table with data to the view
        /// </summary>
        public void FillTable(List<ChartDataInfo> plots, System.Data.DataTable dataTable)
        {
            FillTable(plots, dataTable, null);
        }
        /// <summary>
        /// Adds the table with data to the view
        /// </summary>
        public void FillTable(List<ChartDataInfo> plots, System.Data.DataTable dataTable, 
                              GridDataTable.CellColumnTemplate[] templateColumns)
        {
            // Stored even when the table is null, so ChartDataInfos reflects the last call.
            traces = plots;

            if (dataTable != null)
            {
                if (templateColumns == null)
                {
                    templateColumns = GridDataTable.GetColumnsFromDataTable(dataTable, false);
                }

                for (int i = 0; i < traces.Count; i++)
                {
                    // Trace i captions column i + 1, and extra traces are skipped; with 3 traces
                    // and 3 columns, traces 0 and 1 caption columns 1 and 2, and trace 2 is
                    // dropped because 3 is not less than 3.
                    if (templateColumns != null && i + 1 < templateColumns.Length)
                    {
                        templateColumns[i + 1].ColumnCaption = traces[i].PosName;
                    }
                }

                this.dataTable.LoadDataSource(dataTable, GridDataTable.GridDataTableStyle.ColumnHeader, templateColumns);
                this.dataTable.AutoSizeView(true, this.dataTable.AutoSizeMinHeight, 40);
                this.Visible = true;
            }
            else
            {
                this.Visible = false;
            }

        }
        #endregion
        #region Grid's events

        private void dataTable_KeyDown(object sender, KeyEventArgs e)
        {
            string clipBoardData = "";

            // Ctrl_C is absent from the grid's SpecialKeys set in InitializeComponent, and the
            // copy text is built here.
            if (e.Control && e.KeyCode == Keys.C)
            {
                if (!PluginRoot.IsLicenceValid())
                {
                    Messages.Error(string.Format(resourceManager.GetString("errLicenceMissing"), PluginRoot.getName()));
                    return;
                }

                List<string> tt = dataTable.GetColumnsNames();

                string ttt = string.Empty;

                foreach (string t in tt)
                {
                    // The header line joins the column names, each passed through CutDataSuffix,
                    // with tabs.
                    ttt = ttt + Settings.Data.CutDataSuffix(t) + "\t";
                }

                // Trim removes the trailing tab before the line break is added.
                ttt = ttt.Trim() + "\r\n";

                clipBoardData = string.Empty;

                /*Lista el numero de filas que son seleccionadas de la grilla 
                * de datos en variable allRows
                */
                SourceGrid2.RowInfo[] allRows = dataTable.Selection.SelectedRows;

                /*Lista por filas los datos seleccionados en allRows
                 */
                foreach (SourceGrid2.RowInfo theRow in allRows)
                {
                    //Lista de celdas con datos seleccionados en la fila theRow
                    SourceGrid2.Cells.ICellVirtual[] theCells = theRow.GetCells();

                    /*Accede a datos por celdas dentro del rango de columnas (desde 0 
                     * hasta theCells.Length) y concatena variale clipBoardData
                    */
                    for (int colIndex = 0; colIndex < theCells.Length; colIndex++)
                    {
                        // Every cell of each selected row is read by its row index and column
                        // index.
                        clipBoardData = clipBoardData + theCells[colIndex].GetValue(new Position(theRow.Index, colIndex)) + "\t";
                    }
                    
                    // Trim also drops empty cells at the row's ends; a row of "1", "", "" becomes
                    // "1\t\t\t" and then "1".
                    clipBoardData = clipBoardData.Trim() + "\r\n";
                }

                // Removes the last line break, so the text ends at the last row; with no rows
                // selected, only the header line and its break remain.
                clipBoardData = clipBoardData.Trim();

                Clipboard.SetText(ttt + clipBoardData, TextDataFormat.Text);
            }
        }

        #endregion
        /// <summary>
        /// Components are disposed only on an explicit dispose, while the base class is always
        /// called.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose();
            }

            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The grid is anchored on all four sides so it resizes with the control, and the Ctrl+C
        /// handler is wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.dataTable = new GridDataTable();
            this.SuspendLayout();
            // 
            // dataTable
            // 
            this.dataTable.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataTable.AutoSizeMinHeight = 10;
            this.dataTable.AutoSizeMinWidth = 10;
            this.dataTable.AutoStretchColumnsToFitWidth = false;
            this.dataTable.AutoStretchRowsToFitHeight = false;
            this.dataTable.ContextMenuStyle = SourceGrid2.ContextMenuStyle.None;
            this.dataTable.EnableDelete = true;
            this.dataTable.EnableEdit = true;
            this.dataTable.FocusStyle = SourceGrid2.FocusStyle.None;
            this.dataTable.GridToolTipActive = true;
            this.dataTable.Location = new System.Drawing.Point(0, 0);
            this.dataTable.Name = "grid1";
            this.dataTable.Size = new System.Drawing.Size(207, 317);
            this.dataTable.SpecialKeys = ((SourceGrid2.GridSpecialKeys)(((((((SourceGrid2.GridSpecialKeys.Ctrl_V | SourceGrid2.GridSpecialKeys.Ctrl_X) 
            | SourceGrid2.GridSpecialKeys.Arrows) 
            | SourceGrid2.GridSpecialKeys.Tab) 
            | SourceGrid2.GridSpecialKeys.PageDownUp) 
            | SourceGrid2.GridSpecialKeys.Enter) 
            | SourceGrid2.GridSpecialKeys.Escape)));
            this.dataTable.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataTable_KeyDown);
            this.dataTable.TabIndex = 0;
            // 
            // pTracesDataView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataTable);
            this.Name = "TracesDataPanel";
            this.Size = new System.Drawing.Size(208, 328);
            this.ResumeLayout(false);
        }
    }
}
