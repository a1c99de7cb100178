/*
 * A WinForms user control that lists measurement positions from a DataSet in a four-column grid:
 * the position name, a trace-display checkbox, the number of traces and a finished mark. Grid
 * focus changes, the Data setter and new-position creation all go through
 * UpdateMeasurementGridStatus, which keeps the current row, id and name in one shared
 * StandardMeasurementGridStatus. FillGrid rebuilds every cell from the "Positions" and "Traces"
 * tables each time it runs. Nested behaviour classes attached to cells write back into the
 * DataSet, then refill the grid or raise DataChanged or StatusChanged. updateUI is the full
 * refresh: header first, then the grid, then selection handling.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Measurement.Settings;
using SourceGrid2;
using SourceGrid2.BehaviorModels;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Real;
using SourceGrid2.Cells.Virtual;
using SourceGrid2.DataModels;
using SourceGrid2.VisualModels;

using CheckBox=SourceGrid2.Cells.Real.CheckBox;

namespace Daltalix.Measurement.Gui
{
	/// <summary>
	/// Summary description for pPositionsView.
	/// </summary>
	public class pPositionsView : Daltalix.Measurement.Gui.pPositionsViewBase 
	{
		private System.ComponentModel.IContainer components;

		protected System.Windows.Forms.Button bHidePicture;
		protected System.Windows.Forms.Panel pMeasurement;
		protected System.Windows.Forms.TabControl tabControlHidden;
		protected System.Windows.Forms.TabPage tabMsmntLayout;
		protected System.Windows.Forms.PictureBox picAntennaLayout;
    private pPositionsTableHeader pTableHeader;

		/// <summary>
		/// A plain public delegate field rather than an event, so an assignment from outside
		/// replaces any earlier handler; gridMeasurement_DoubleClick invokes it with the current
		/// position id.
		/// </summary>
		public EventHandler<PositionChangedEventArgs> PositionDoubleClick;

		/// <summary>
		/// Raised through FireDataChanged after selection or trace-display changes; the args carry
		/// either the highlighted position ids or nothing.
		/// </summary>
		public event DataChangedEventHandler DataChanged;

		/// <summary>
		/// Raised through FireStatusChanged after a click on a finished-mark cell.
		/// </summary>
		public event StatusChangedEventHandler StatusChanged;

		
		/// <summary>
		/// Pixel width that SetGridColumnsWidth gives to columns 1 to 3 in both the header grid and
		/// the body grid, so their columns line up.
		/// </summary>
		protected const int NARROWCOL_WIDTTH=40;

		/// <summary>
		/// When true, FillGrid appends one extra last row whose single cell spans all four columns
		/// and lets the user type the name of a new position.
		/// </summary>
		protected bool allowCustomPositions;

		public pPositionsView()
		{
			InitializeComponent();
			// Created here so UpdateMeasurementGridStatus and FillGrid can read it before any Data
			// is assigned; the MeasurementGridStatus setter may replace it later.
			measurementGridStatus = new StandardMeasurementGridStatus();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private  void InitializeComponent()
		{
			this.pTableHeader = new pPositionsTableHeader();
			this.gridMeasurement = new SourceGrid2.Grid();
			this.bHidePicture = new System.Windows.Forms.Button();
			this.pMeasurement = new System.Windows.Forms.Panel();
			this.tabControlHidden = new System.Windows.Forms.TabControl();
			this.tabMsmntLayout = new System.Windows.Forms.TabPage();
			this.picAntennaLayout = new System.Windows.Forms.PictureBox();
			this.pMeasurement.SuspendLayout();
			this.tabControlHidden.SuspendLayout();
			this.tabMsmntLayout.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picAntennaLayout)).BeginInit();
			this.SuspendLayout();
			// 
			// gridMeasurement
			// 
			this.gridMeasurement.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.gridMeasurement.AutoSizeMinHeight = 10;
			this.gridMeasurement.AutoSizeMinWidth = 10;
			this.gridMeasurement.AutoStretchColumnsToFitWidth = false;
			this.gridMeasurement.AutoStretchRowsToFitHeight = false;
			this.gridMeasurement.ContextMenuStyle = SourceGrid2.ContextMenuStyle.CellContextMenu;
			this.gridMeasurement.CustomSort = false;
			this.gridMeasurement.FocusStyle = SourceGrid2.FocusStyle.None;
			this.gridMeasurement.GridToolTipActive = true;
			this.gridMeasurement.Location = new System.Drawing.Point(0, 16);
			this.gridMeasurement.Name = "gridMeasurement";
			this.gridMeasurement.Size = new System.Drawing.Size(272, 122);
			this.gridMeasurement.SpecialKeys = SourceGrid2.GridSpecialKeys.Default;
			this.gridMeasurement.TabIndex = 0;
			this.gridMeasurement.CellGotFocus += new SourceGrid2.PositionCancelEventHandler(this.gridMeasurement_CellGotFocus);
			this.gridMeasurement.Click += new System.EventHandler(this.gridMeasurement_Click);
			this.gridMeasurement.KeyUp += new System.Windows.Forms.KeyEventHandler(this.gridMeasurement_KeyUp);
			this.gridMeasurement.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gridMeasurement_KeyDown);
			this.gridMeasurement.DoubleClick += new System.EventHandler(this.gridMeasurement_DoubleClick);
			this.gridMeasurement.ContextMenu.Popup += new System.EventHandler(this.ContextMenu_Popup);
			// 
			// bHidePicture
			// 
			this.bHidePicture.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.bHidePicture.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.bHidePicture.Location = new System.Drawing.Point(0, 136);
			this.bHidePicture.Name = "bHidePicture";
			this.bHidePicture.Size = new System.Drawing.Size(272, 10);
			this.bHidePicture.TabIndex = 9;
			this.bHidePicture.Click += new System.EventHandler(this.bHidePicture_Click);
			// 
			// pMeasurement
			// 
			this.pMeasurement.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pMeasurement.Controls.Add(this.pTableHeader);
			this.pMeasurement.Controls.Add(this.bHidePicture);
			this.pMeasurement.Controls.Add(this.gridMeasurement);
			this.pMeasurement.Location = new System.Drawing.Point(6, 11);
			this.pMeasurement.Name = "pMeasurement";
			this.pMeasurement.Size = new System.Drawing.Size(272, 149);
			this.pMeasurement.TabIndex = 18;
			// 
			// pTableHeader
			// 
			this.pTableHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pTableHeader.Location = new System.Drawing.Point(0, 0);
			this.pTableHeader.Name = "pTableHeader";
			this.pTableHeader.Size = new System.Drawing.Size(272, 16);
			this.pTableHeader.TabIndex = 10;
			// 
			// tabControlHidden
			// 
			this.tabControlHidden.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tabControlHidden.Controls.Add(this.tabMsmntLayout);
			this.tabControlHidden.Location = new System.Drawing.Point(6, 166);
			this.tabControlHidden.Name = "tabControlHidden";
			this.tabControlHidden.SelectedIndex = 0;
			this.tabControlHidden.Size = new System.Drawing.Size(272, 308);
			this.tabControlHidden.TabIndex = 20;
			// 
			// tabMsmntLayout
			// 
			this.tabMsmntLayout.BackColor = System.Drawing.Color.White;
			this.tabMsmntLayout.Controls.Add(this.picAntennaLayout);
			this.tabMsmntLayout.Location = new System.Drawing.Point(4, 22);
			this.tabMsmntLayout.Name = "tabMsmntLayout";
			this.tabMsmntLayout.Padding = new System.Windows.Forms.Padding(3);
			this.tabMsmntLayout.Size = new System.Drawing.Size(264, 282);
			this.tabMsmntLayout.TabIndex = 0;
			this.tabMsmntLayout.Text = "tabPage1";
			// 
			// picAntennaLayout
			// 
			this.picAntennaLayout.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.picAntennaLayout.Location = new System.Drawing.Point(7, 7);
			this.picAntennaLayout.Margin = new System.Windows.Forms.Padding(4);
			this.picAntennaLayout.Name = "picAntennaLayout";
			this.picAntennaLayout.Size = new System.Drawing.Size(316, 417);
			this.picAntennaLayout.TabIndex = 18;
			this.picAntennaLayout.TabStop = false;
			// 
			// pPositionsView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.pMeasurement);
			this.Controls.Add(this.tabControlHidden);
			this.Name = "pPositionsView";
			this.Size = new System.Drawing.Size(284, 477);
			((System.ComponentModel.ISupportInitialize)(this.picAntennaLayout)).EndInit();
			this.pMeasurement.ResumeLayout(false);
			this.tabControlHidden.ResumeLayout(false);
			this.tabMsmntLayout.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The focused cell has changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void gridMeasurement_CellGotFocus(object sender,PositionCancelEventArgs e)
		{
			// Body rows map one-to-one to Positions rows, so the focused row index selects the
			// current position; the extra new-position row lies one past the table, which makes
			// the id and name null.
			UpdateMeasurementGridStatus(e.Position.Row);
		}

		protected virtual void gridMeasurement_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			HandleMeasurementGridCellsSelection();
		}

		protected virtual void gridMeasurement_Click(object sender, System.EventArgs e)
		{
			HandleMeasurementGridCellsSelection();
		}

		protected virtual void gridMeasurement_DoubleClick(object sender, System.EventArgs e)
		{
			// PositionDoubleClick is raised only when the selection yields at least one position,
			// and it carries the single current id, not the whole selection.
			if (HandleMeasurementGridCellsSelection())
			{
				PositionChangedEventArgs ea = new PositionChangedEventArgs(MeasurementGridStatus.CurrentPositionID);
				if (PositionDoubleClick != null)
				{
					PositionDoubleClick(this, ea);
				}
			}

		}
		/// <summary>
		/// Lets the nested behaviours and derived views raise DataChanged; does nothing when no
		/// handler is attached.
		/// </summary>
		protected void FireDataChanged(object sender, PositionChangedEventArgs ar)
		{
			if (DataChanged != null)
				DataChanged(sender,  ar);	
		}

		protected void FireStatusChanged(object sender)
		{
			if (StatusChanged != null)
				StatusChanged(sender);	
		}


		private void bHidePicture_Click(object sender, EventArgs e)
		{
			// Toggles the picture area. If the panel's bottom edge is at or above the tab
			// control's top, the panel grows over the tab area; otherwise it shrinks back. With
			// the designer values (panel Y 11, tabs Y 166, height 308) it expands to 166 - 11 +
			// 308 = 463 and collapses to 155; the initial bottom edge 160 is at most 166, so the
			// first click expands.
			if (pMeasurement.Location.Y + pMeasurement.Size.Height <= tabControlHidden.Location.Y)
			{
				pMeasurement.Size = new Size(pMeasurement.Size.Width,
					tabControlHidden.Location.Y - pMeasurement.Location.Y + tabControlHidden.Size.Height);
				bHidePicture.ImageIndex = 0;
			}
			else
			{
				bHidePicture.ImageIndex = 1;
				pMeasurement.Size = new Size(pMeasurement.Size.Width,
					tabControlHidden.Location.Y - pMeasurement.Location.Y);
			}
		}

		public virtual System.Data.DataSet Data
		{
			set
			{
				data = value;
				// Passing -1 keeps the stored row and only rereads its id and name from the new
				// DataSet; the setter does not refill the grid, which FillGrid or updateUI must
				// do.
				UpdateMeasurementGridStatus(-1);
			}
			get{return data;}
		}

	
		public virtual StandardMeasurementGridStatus MeasurementGridStatus
		{
			set{measurementGridStatus = value;}
			get{return measurementGridStatus;}
		}

		public virtual string NewMeasurementCaption
		{
			get
			{
				// Also restored into the new-position cell when its edit is cancelled.
				return resourceManager.GetString("NewMeasurement")+"...";
			}
		}


		public bool AllowCustomPositions
		{
			set{allowCustomPositions = value;}
			get{return allowCustomPositions;}
		}

		private bool allowPositionNameEditing;
		/// <summary>
		/// When true, FillGrid makes a name cell editable only if the row id starts with
		/// "Measurement", the prefix CreatePositionID gives to added positions.
		/// </summary>
		public bool AllowPositionNameEditing
		{
			set{allowPositionNameEditing = value;}
			get{return allowPositionNameEditing;}
		}

		/// <summary>
		/// Sets "selected" to flag on each Traces row whose id is in posIDs, except that rows
		/// marked "default" always end up selected. It runs only when both Traces and Results
		/// exist, then applies the same rule to Results ids carrying the "_r" suffix. A null list
		/// does nothing.
		/// </summary>
		protected virtual void SetDisplayedPositionTraces(bool flag, IList posIDs)
		{
			if (posIDs == null) return;

			if (Data.Tables.Contains("Traces") && Data.Tables.Contains("Results"))
			{
				foreach (DataRow r in Data.Tables["Traces"].Rows)
				{
					if (posIDs.Contains(r["id"]))
					{
						if (flag)
							r["selected"] = true;
						else
							r["selected"] = false;

						if ((bool)r["default"])
						{
							r["selected"] = true;
						}
					}
				}
				SetDisplayedResultTraces("Results","_r",flag,posIDs);
			}

		}

		/// <summary>
		/// Same selection rule as for traces, but ids are matched after removing the suffix. A null
		/// table name returns at once, and a missing table changes nothing.
		/// </summary>
		protected void SetDisplayedResultTraces(string resultsTableName, string resultsSufix, bool flag, IList posIDs)
		{
			string id;

			if (resultsTableName == null) return;

			if (Data.Tables.Contains(resultsTableName))
			{
				foreach (DataRow r in Data.Tables[resultsTableName].Rows)
				{
					id = (string)r["id"];
					// Replace removes every occurrence, e.g. "Measurement3_r" becomes
					// "Measurement3" and then matches that position id.
					id = id.Replace(resultsSufix,"");
					if (posIDs.Contains(id))
					{
						if (flag)
							r["selected"] = true;
						else
							r["selected"] = false;

						if ((bool)r["default"])
						{
							r["selected"] = true;
						}
					}
				}
			}


		}

		/// <summary>
		/// Hook run after a display checkbox click; empty here.
		/// </summary>
		protected virtual void UpdateSelectionFilter() {}




		/// <summary>
		/// Handle the cell selection, ensuring that the right positions are shown.
		/// </summary>
		/// <returns>Single position is selected</returns>
		protected bool HandleMeasurementGridCellsSelection()
		{
			ArrayList positions = GetSelectedPositionIds();
						
			// With at least one selected id, listeners get the ids as highlighted positions, then
			// the layout picture hook runs and true is returned; with none, nothing is raised and
			// false is returned.
			if (positions.Count > 0)
			{
				PositionChangedEventArgs ea = new PositionChangedEventArgs(null);
				ea.HighlighPositions = positions;
				FireDataChanged(this, ea);
				UpdateMeasurementLayoutPicture();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Update the current position ID, name and position tables row
		/// </summary>
		protected virtual void UpdateMeasurementGridStatus(int rowindex)
		{
			DataSet ds = this.Data;
			if (ds == null) return;

			// A non-negative rowindex moves the current row, and a negative one reuses the stored
			// row; the early return covers a negative call while the current id is still "".
			if (rowindex < 0 && measurementGridStatus.CurrentPositionID == "") return;

			DataTable t = (DataTable)ds.Tables["Positions"];

			if (rowindex >= 0)
				measurementGridStatus.CurrentPositionsTableRow = rowindex;

			// A stored row of -1 or less is reported both to the log and to the user, and the
			// status is left unchanged.
			if (measurementGridStatus.CurrentPositionsTableRow <= -1)
			{
				Log.log.Error("Index out of bounds.");
				Messages.Error("Index out of bounds. See log file for detail.");
				return;
			}

			// The row just past the last position clears id and name: with 3 positions, row 3 (the
			// new-position row) gives null for both.
			if (measurementGridStatus.CurrentPositionsTableRow >= t.Rows.Count)
			{
				measurementGridStatus.CurrentPositionID = null;
				measurementGridStatus.CurrentPositionName = null;
			}
			else
			{
				DataRow r = t.Rows[measurementGridStatus.CurrentPositionsTableRow];
				measurementGridStatus.CurrentPositionID   = (string)r["id"];
				measurementGridStatus.CurrentPositionName = (string)r["position"];				
			}
		}
	
		/// <summary>
		/// Hook run after a selection that found positions; empty here.
		/// </summary>
		protected virtual void UpdateMeasurementLayoutPicture() {}

		protected virtual void FillGrid()
		{
			DataSet ds = (DataSet)this.Data;
			FillGrid(ds);
		}


		protected virtual void FillGrid(DataSet dataset)
		{
			if (dataset == null) return;

			SourceGrid2.VisualModels.Common commonModel = new SourceGrid2.VisualModels.Common(false);
			commonModel.BackColor = Color.White;

			// Redim(0, 0) drops all old cells, so each call rebuilds the grid from scratch.
			// Example: 5 positions with custom positions allowed give 6 rows, and row 5 holds the
			// new-position cell.
			this.gridMeasurement.Redim(0, 0);

			DataTable positions = dataset.Tables["Positions"];
			int row = positions.Rows.Count;

			if (allowCustomPositions)
			{
				row++;
				this.gridMeasurement.Redim(row, 4); // Add the row for adding new positions 

				SourceGrid2.Cells.Real.Cell cellX = new SourceGrid2.Cells.Real.Cell(NewMeasurementCaption, SourceGrid2.Utility.CreateDataModel(typeof(string)), commonModel);
				cellX.Behaviors.Add(new NewMeasurementCellBehaviour(this));
				this.gridMeasurement[row - 1, 0] = cellX;
				cellX.ColumnSpan = 4;

				this.AddCustomPositionItemsToContextMenu();
			}
			else
			{
				this.gridMeasurement.Redim(row, 4);
			}

			// When no context menu has been built, the cell context menu is switched off instead
			// of showing an empty one.
			this.AddAdvancedPositionItemsToContextMenu();

			if (this.gridcontextMenu != null)
			{
				this.gridMeasurement.Selection.ContextMenuItems  = this.gridcontextMenu;
				this.gridMeasurement.ContextMenuStyle = SourceGrid2.ContextMenuStyle.CellContextMenu;
			}
			else
			{
				this.gridMeasurement.ContextMenuStyle = SourceGrid2.ContextMenuStyle.None;
			}

			// Positions fill the grid from row 0 downward, so the new-position row, if any, stays
			// last.
			row = 0;

			// Called after Redim because SetGridColumnsWidth only acts on a grid that already has
			// exactly four columns.
			SetGridColumnsWidth(this.gridMeasurement);

			// scan through the table
			foreach (DataRow rows in positions.Rows)
			{
				// define the visual model for this cell.
				commonModel = new SourceGrid2.VisualModels.Common(false);
				commonModel.BackColor = Color.White;

				// get the position and id
				object data = rows["position"];
				// The cast requires a string id in each Positions row.
				string id = (string)rows["id"];

				if (this.allowPositionNameEditing)
				{
					if (id.StartsWith("Measurement"))
					{
						// enable editing for positions that don't belong to the template
						SourceGrid2.Cells.Real.Cell cellTM = new SourceGrid2.Cells.Real.Cell(data, SourceGrid2.Utility.CreateDataModel(typeof(string)), commonModel);
						cellTM.Behaviors.Add(new PositionNameEditor(rows, PluginRoot));
						cellTM.EditableMode = SourceGrid2.EditableMode.Focus;
						this.gridMeasurement[row, 0] = cellTM;
					}
					else
					{
						this.gridMeasurement[row, 0] = new SourceGrid2.Cells.Real.Cell(data, null, commonModel);
					}
				}
				else
				{
					this.gridMeasurement[row, 0] = new SourceGrid2.Cells.Real.Cell(data, null, commonModel);
				}

				// Check the traces for this position and render the trace checkbox accordingly.
				int count = 0;
				bool selected = false;

				if (dataset.Tables.Contains("Traces"))
				{
					// Get the id now
					object posid = rows["id"];

					// enumerate traces. Check all and count the traces for this id.
					foreach (DataRow mrows in dataset.Tables["Traces"].Rows)
					{
						// Counts every trace with this position id; the checkbox is checked if any
						// of them is selected, and once one is found the flag stops being read
						// while counting continues.
						if (mrows["id"].Equals(posid))
						{
							count++;
							if (!selected)
							{
								selected = (bool)mrows["selected"];
							}
						}
					}
				}

				// Create a checkbox cell, checked if any trace of this position is selected.
				this.gridMeasurement[row, 1] = new SourceGrid2.Cells.Real.CheckBox(selected);			
				
				this.gridMeasurement[row, 1].Behaviors.Add(new DisplayCellBehaviour(this));

				// disable the editor when no traces are defined for this position.
				if (count > 0)
					((SourceGrid2.Cells.Real.CheckBox)this.gridMeasurement[row, 1]).EnableEdit = true;
				else
					((SourceGrid2.Cells.Real.CheckBox)this.gridMeasurement[row, 1]).EnableEdit = false;

				// number of traces defined for this position
				SourceGrid2.Cells.Real.Cell cell = new SourceGrid2.Cells.Real.Cell(count,null, commonModel);
				cell.TextAlignment = ContentAlignment.MiddleCenter;

				this.gridMeasurement[row,2] = cell;

				SourceGrid2.VisualModels.Common commonModel2 = new SourceGrid2.VisualModels.Common(false);
				commonModel2.ImageAlignment = ContentAlignment.MiddleCenter;

				// The finished column shows an image only: APPLY when finished, DELETE otherwise,
				// via a separate visual model assigned to a cell with empty text.
				if ((bool)rows["finished"])
				{
					commonModel2.Image = Daltalix.Common.Icons.APPLY;
				}
				else
				{
					commonModel2.Image = Daltalix.Common.Icons.DELETE;
				}

				// Create the finished mark cell
				cell = new SourceGrid2.Cells.Real.Cell("", null, commonModel);
				cell.TextAlignment = ContentAlignment.MiddleCenter;
				this.gridMeasurement[row,3] = cell;
					
				this.gridMeasurement[row,3].Behaviors.Add(new FinishedCellBehaviour(this));

				cell.VisualModel = commonModel2;

				row++;
			}

			// Reselects the stored row, clamped to the last grid row: a stored 7 with 6 grid rows
			// selects row 5; a negative stored row selects nothing.
			int cur = measurementGridStatus.CurrentPositionsTableRow;
			if (cur >= this.gridMeasurement.Rows.Count)
				cur = this.gridMeasurement.Rows.Count - 1;
			if (cur >= 0)
				this.gridMeasurement.Rows[cur].Select = true;

			this.gridMeasurement.AutoSizeAll();
			this.gridMeasurement.AutoStretchColumnsToFitWidth = true;
			this.gridMeasurement.StretchColumnsToFitWidth();

			try
			{
				// Scrolling errors are only logged, so they never abort the refresh.
				this.ShowActiveCell(measurementGridStatus.CurrentPositionsTableRow);
			}
			catch(Exception e)
			{
				Log.Error("ShowActiveCell error.", e);
			}

		}

		protected void UpdateTableHeader()
		{
			// The header is a separate one-row grid with the same four columns and narrow widths,
			// so its cells line up with the body grid.
			SourceGrid2.VisualModels.Common headerModel = new SourceGrid2.VisualModels.Common(false);
			headerModel.BackColor = GUIColors.TableTitleCellColor;
			headerModel.ForeColor = GUIColors.TableTitleCellFontColor;
			headerModel.TextAlignment = ContentAlignment.MiddleCenter;

			SourceGrid2.Grid header = this.pTableHeader.GridHeader;
			header.Redim(1, 4);
			SetGridColumnsWidth(header);
			header[0, 0] = new SourceGrid2.Cells.Real.Cell(this.resourceManager.GetString("Position"), null, headerModel);
			header[0, 1] = new SourceGrid2.Cells.Real.Cell(this.resourceManager.GetString(""), null, headerModel);
			header[0, 2] = new SourceGrid2.Cells.Real.Cell(this.resourceManager.GetString("Traces"), null, headerModel);
			header[0, 3] = new SourceGrid2.Cells.Real.Cell(this.resourceManager.GetString("Finished"), null, headerModel);
			header.AutoSizeAll();
			header.AutoStretchColumnsToFitWidth = true;
			header.StretchColumnsToFitWidth();
		}

		/// <summary>
		/// Only grids with exactly four columns are touched; column 0 keeps its automatic sizing.
		/// </summary>
		protected static void SetGridColumnsWidth(GridVirtual grid)
		{
			if (grid == null) return;
			if (grid.ColumnsCount != 4) return;

			grid.Columns[1].AutoSizeMode = SourceGrid2.AutoSizeMode.None;
			grid.Columns[1].Width = NARROWCOL_WIDTTH;

			grid.Columns[2].AutoSizeMode = SourceGrid2.AutoSizeMode.None;
			grid.Columns[2].Width = NARROWCOL_WIDTTH;

			grid.Columns[3].AutoSizeMode = SourceGrid2.AutoSizeMode.None;
			grid.Columns[3].Width = NARROWCOL_WIDTTH;
		}

		public virtual void updateUI()
		{
			// the chart..
			this.tabMsmntLayout.Text = this.resourceManager.GetString("Layout");

			// grid updates
			this.UpdateTableHeader();
			// Order matters: the header and grid are rebuilt before UpdateChart, so listeners see
			// highlights that match the refilled grid.
			this.FillGrid();

			this.UpdateChart();

		}

		public void UpdateChart()
		{
			// Only reruns selection handling, which raises DataChanged when positions are
			// selected.
			this.HandleMeasurementGridCellsSelection();
		}



		public void ShowActiveCell(int rowIndex)
		{
			// Scrolls to the row after rowIndex: rowIndex 2 shows row 3 when the grid has at least
			// 4 rows; otherwise nothing happens.
			if ((rowIndex + 1) < this.gridMeasurement.RowsCount)
			{
				this.gridMeasurement.ShowCell(this.gridMeasurement[rowIndex+1, 0]);
			}
		}

		protected virtual string CreatePositionsName()
		{
			// measurement name is first n-th measurement
			DataTable t = (DataTable)this.Data.Tables["Positions"];
			// The name is taken from the count before the new row is added: with 3 positions it is
			// "Measurement 3". A missing table gives null, and CreateNewMeasurement then adds
			// nothing.
			if (t != null) return "Measurement " + ((DataTable)t).Rows.Count;
			return null;
		}


		protected virtual string CreatePositionID()
		{
			// measurement id is first n-th measurement
			DataTable t = (DataTable)this.Data.Tables["Positions"];
			// Same count as the name but with no space, e.g. "Measurement3"; this prefix is what
			// enables name editing in FillGrid.
			if (t != null) return "Measurement"+((DataTable)t).Rows.Count;
			return null;
		}


		public void CreateNewMeasurement()
		{
			CreateNewMeasurement(this.CreatePositionsName());
		}

		public virtual void CreateNewMeasurement(string name)
		{
			
			// Without data, a Positions table or a name, no row is added and nothing is refreshed.
			if (this.Data == null) return;

			DataTable t = (DataTable)this.Data.Tables["Positions"];
			if (t == null) return;
			if (name == null) return;

			// Computed before the row is added, so the id matches the suggested name's number.
			string id = this.CreatePositionID();

			DataRow r = t.NewRow();

			r["id"] = id;
			r["position"] = name;
			// New positions start unfinished; columns not set here take the table's defaults.
			r["finished"] = false;
			t.Rows.Add(r);

			// The new last row becomes current, the grid is refilled so it shows and is selected,
			// and then selection handling notifies listeners.
			int rw = t.Rows.Count - 1;
			this.UpdateMeasurementGridStatus(rw);
			this.FillGrid();
			this.HandleMeasurementGridCellsSelection();
		}



		#region EventBehaviourHandlers

		/// <summary>
		/// Event behavior handling of the trace display checkbox.
		/// </summary>
		public class DisplayCellBehaviour : IBehaviorModel
		{
			private readonly pPositionsView frm;

			public DisplayCellBehaviour(pPositionsView frmMain)
			{
				this.frm = frmMain;
			}

			public void OnClick(PositionEventArgs e)
			{
				// Acts on the current position from the shared status, set when the cell got
				// focus, and uses the checkbox value after the click.
				CheckBox c = (CheckBox)e.Cell;

				ArrayList al = new ArrayList();
				al.Add(frm.measurementGridStatus.CurrentPositionID);

				frm.SetDisplayedPositionTraces((bool)(c.Value),al);

				// The filter hook runs before DataChanged is raised, so derived views can update
				// first.
				frm.UpdateSelectionFilter();

				// Fire the updates...
				PositionChangedEventArgs ea = new PositionChangedEventArgs(null);
				// Raised with a null id and no highlight list.
				frm.FireDataChanged(this, ea);
			}

			public void OnMouseDown(PositionMouseEventArgs e){}
			public void OnMouseUp(PositionMouseEventArgs e){}
			public void OnKeyDown(PositionKeyEventArgs e){}
			public void OnKeyUp(PositionKeyEventArgs e){}
			public void OnMouseEnter(PositionEventArgs e){}
			public void OnMouseMove(PositionMouseEventArgs e){}
			public void OnContextMenuPopUp(PositionContextMenuEventArgs e){}
			public void OnValueChanged(PositionEventArgs e){}
			public void OnMouseLeave(PositionEventArgs e){}
			public void OnDoubleClick(PositionEventArgs e){}
			public void OnKeyPress(PositionKeyPressEventArgs e){}
			public void OnFocusEntering(PositionCancelEventArgs e){}
			public void OnFocusEntered(PositionEventArgs e){}
			public void OnFocusLeaving(PositionCancelEventArgs e){}
			public void OnFocusLeft(PositionEventArgs e){}
			public void OnEditStarting(PositionCancelEventArgs e){}
			public void OnEditEnded(PositionCancelEventArgs e){}
			/// <summary>
			/// Every other behaviour hook is a no-op.
			/// </summary>
			public bool CanReceiveFocus {get {return true;}}

		}

		public class FinishedCellBehaviour : IBehaviorModel
		{
			private readonly pPositionsView frm;

			public FinishedCellBehaviour(pPositionsView frmMain)
			{
				this.frm = frmMain;
			}


			public void OnClick(PositionEventArgs e)
			{
				// Counts traces of the current position; the finished flag is toggled only if
				// there is at least one. The grid is refilled and StatusChanged raised even when
				// nothing changed.
				int count = 0;

				DataSet ds = frm.Data;

				if (ds.Tables.Contains("Traces"))
				{
					
					foreach (DataRow r in ds.Tables["Traces"].Rows)
					{
						if (r["id"].Equals(frm.measurementGridStatus.CurrentPositionID))
						{
							count++;
						}
					}
				}
				else
				{
					Log.log.Error("Traces table is missing");
				}

				if (count > 0)
				{
					if (!ds.Tables.Contains("Positions"))
					{
						Log.log.Error("Positions table is missing");
					}
					else
					{
						foreach (DataRow r in ds.Tables["Positions"].Rows)
						{
							if (r["id"].Equals(frm.measurementGridStatus.CurrentPositionID))
							{
								bool b = (bool)r["finished"];
								r["finished"] = !b;
								// Stops at the first Positions row with the current id.
								break;
							}
						}
					}
				}

				frm.FillGrid();

				frm.FireStatusChanged(this);

			}

			public void OnMouseDown(PositionMouseEventArgs e){}
			public void OnMouseUp(PositionMouseEventArgs e){}
			public void OnKeyDown(PositionKeyEventArgs e){}
			public void OnKeyUp(PositionKeyEventArgs e){}
			public void OnMouseEnter(PositionEventArgs e){}
			public void OnMouseMove(PositionMouseEventArgs e){}
			public void OnContextMenuPopUp(PositionContextMenuEventArgs e){}
			public void OnValueChanged(PositionEventArgs e){}
			public void OnMouseLeave(PositionEventArgs e){}
			public void OnDoubleClick(PositionEventArgs e){}
			public void OnKeyPress(PositionKeyPressEventArgs e){}
			public void OnFocusEntering(PositionCancelEventArgs e){}
			public void OnFocusEntered(PositionEventArgs e){}
			public void OnFocusLeaving(PositionCancelEventArgs e){}
			public void OnFocusLeft(PositionEventArgs e){}
			public void OnEditStarting(PositionCancelEventArgs e){}
			public void OnEditEnded(PositionCancelEventArgs e){}
			public bool CanReceiveFocus {get {return true;}}

		}


		public class NewMeasurementCellBehaviour  : IBehaviorModel
		{
			private readonly pPositionsView parentdialog;

			public NewMeasurementCellBehaviour(pPositionsView parent)
			{
				this.parentdialog = parent;
			}

			/// <summary>
			/// Clicking does nothing; a new position is created through the edit cycle.
			/// </summary>
			public void OnClick(PositionEventArgs e)
			{
			}
			public void OnMouseDown(PositionMouseEventArgs e){}
			public void OnMouseUp(PositionMouseEventArgs e){}
			public void OnKeyDown(PositionKeyEventArgs e){}
			public void OnKeyUp(PositionKeyEventArgs e){}
			public void OnMouseEnter(PositionEventArgs e){}
			public void OnMouseMove(PositionMouseEventArgs e){}
			public void OnContextMenuPopUp(PositionContextMenuEventArgs e){}
			public void OnValueChanged(PositionEventArgs e){}
			public void OnMouseLeave(PositionEventArgs e){}
			public void OnDoubleClick(PositionEventArgs e){}
			public void OnKeyPress(PositionKeyPressEventArgs e){}
			public void OnFocusEntering(PositionCancelEventArgs e){}
			public void OnFocusEntered(PositionEventArgs e){}
			public void OnFocusLeaving(PositionCancelEventArgs e){}
			public void OnFocusLeft(PositionEventArgs e){}
			
			public void OnEditStarting(PositionCancelEventArgs e)
			{
				// On edit start the caption is replaced by a suggested name such as "Measurement
				// 3", which the user may accept or change.
				e.Cell.SetValue(e.Position, this.parentdialog.CreatePositionsName());
			}

			public void OnEditEnded(PositionCancelEventArgs e)
			{
				// An accepted edit creates a position with the typed text, and that call refills
				// the grid, replacing this cell; a cancelled edit restores the caption.
				if (!e.Cancel)
				{
					parentdialog.CreateNewMeasurement((string)e.Cell.GetValue(e.Position));
				}
				else
				{
					e.Cell.SetValue(e.Position, this.parentdialog.NewMeasurementCaption);
				}
			}



			public bool CanReceiveFocus {get {return true;}}
		}


		#endregion

	}
}
