/*
 * Shows a list of settings objects in a three-column grid so the user can see which file each one
 * uses and open an editor for it. Setting GridData or calling UpdateUI runs DisplayGridData, which
 * asks AddSettingsRows for two rows per item (a title row and a file row) and then copies those
 * cells into the grid. Items may be DeviceSettings, Params or FFSholder; each kind is handled in
 * its own branch. The nested behavior models attach to cells: ShowFactorsDialog opens an edit
 * dialog on click, and RemoveSettings resets an item to defaults when its combo box is set to the
 * "None" entry.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using SourceGrid2;
using SourceGrid2.Cells.Real;
using SourceLibrary.ComponentModel.Validator;
using Daltalix.Common;
using Daltalix.Measurement.Settings;
using System.IO;
using System.Text;
using System.Resources;
using Daltalix.Plugins;
using System.Drawing;

namespace Daltalix.Measurement.Gui
{
    public class pFactorFiles : System.Windows.Forms.UserControl
    {
        Grid gridSettings;
        private System.ComponentModel.Container components;
        private ResourceManager resources;
        /// <summary>
        /// Backing list for GridData; the same list object the caller assigned is kept and used.
        /// </summary>
        ArrayList data;
        /// <summary>
        /// Shared visual for label and plain text cells: white background, text aligned
        /// middle-left.
        /// </summary>
        SourceGrid2.VisualModels.Common boldVisual;
        /// <summary>
        /// Shared visual for the open cell of locked items; it shows the lock image at the right
        /// edge.
        /// </summary>
        SourceGrid2.VisualModels.MultiImages lockedVisual;
        /// <summary>
        /// Shared visual for the open cell of unlocked items; it shows the folder image centered.
        /// </summary>
        SourceGrid2.VisualModels.Common iconVisual;
        /// <summary>
        /// Backs IgnoreFieldsLock; while true, every Locked flag is treated as false, so all items
        /// get editable cells.
        /// </summary>
        bool doNotLockPreferencesFields = false;

        public pFactorFiles()
        {
            InitializeComponent();

            // Loaded before any grid is built, because GetText, GetToolTip, the "None" combo entry
            // and RemoveSettings all read from it.
            resources = Loader.getLanguageResource();

            boldVisual = new SourceGrid2.VisualModels.Common(false);
            boldVisual.BackColor = Color.White;
            boldVisual.TextAlignment = ContentAlignment.MiddleLeft;

            lockedVisual = new SourceGrid2.VisualModels.MultiImages(false);
            lockedVisual.SubImages.Add(new SourceLibrary.Drawing.PositionedImage(Icons.LOCK,
                ContentAlignment.MiddleRight));

            //create an icon visual
            iconVisual = new SourceGrid2.VisualModels.Common(false);
            iconVisual.ImageAlignment = ContentAlignment.MiddleCenter;
            iconVisual.Image = Icons.YELLOWFOLDER;
        }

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
        private void InitializeComponent()
        {
            this.gridSettings = new SourceGrid2.Grid();
            this.SuspendLayout();
            // 
            // gridSettings
            // 
            this.gridSettings.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.gridSettings.AutoSizeMinHeight = 10;
            this.gridSettings.AutoSizeMinWidth = 10;
            this.gridSettings.AutoStretchColumnsToFitWidth = false;
            this.gridSettings.AutoStretchRowsToFitHeight = false;
            this.gridSettings.ContextMenuStyle = SourceGrid2.ContextMenuStyle.ColumnResizeWithoutDouble | SourceGrid2.ContextMenuStyle.RowResize;
            this.gridSettings.CustomSort = false;
            this.gridSettings.FocusStyle = SourceGrid2.FocusStyle.None;
            this.gridSettings.GridToolTipActive = true;
            this.gridSettings.Location = new System.Drawing.Point(0, 0);
            this.gridSettings.Name = "grid";
            this.gridSettings.Size = new System.Drawing.Size(382, 218);
            this.gridSettings.SpecialKeys = SourceGrid2.GridSpecialKeys.Default;
            this.gridSettings.TabIndex = 0;
            // 
            // pFactorFiles
            // 
            this.Controls.Add(this.gridSettings);
            this.Name = "pFactorFiles";
            this.Size = new System.Drawing.Size(382, 218);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Rebuilds every row from GridData; the nested behaviors call it after a dialog or reset
        /// changes an item.
        /// </summary>
        public void UpdateUI()
        {
            DisplayGridData(GridData);
        }

        public ArrayList GridData
        {
            get
            {
                // Lazy creation means DisplayGridData always gets a list, never null.
                if (data == null)
                    data = new ArrayList();
                return data;
            }
            set
            {
                // Assigning a new list redraws right away; changing items inside the list needs an
                // explicit UpdateUI call.
                data = value;
                UpdateUI();
            }
        }

        public Grid Grid
        {
            get
            {
                return this.gridSettings;
            }
        }

        /// <summary>
        /// Works in two phases: it first gathers each row as a list of cells, then resizes the grid
        /// once and copies the cells in. Null items are reported to the user, logged and skipped.
        /// Items of any other type are skipped with no message. For example, two Params items give
        /// four rows: title, file, title, file.
        /// </summary>
        void DisplayGridData(ArrayList data) 
        {
            ArrayList gridRows = new ArrayList();
            bool locked = false;

            foreach (object settings in data)
            {
                if (settings == null)
                {
                    Messages.Error(GetText("errSettingsMissing"));
                    Log.log.Fatal("Settings missing in the settings list");
                    continue;
                }

                // DeviceSettings is tested first, so an object that is both DeviceSettings and
                // Params takes this branch.
                if (settings is DeviceSettings)
                {
                    Params parameters = ((DeviceSettings)settings).Parameters;
                    // Computed for each item, but after the loop only the last item's value is
                    // left, and that value sets the width of column 2.
                    locked = parameters.Locked && !IgnoreFieldsLock;
                    AddSettingsRows(gridRows, parameters.Name, parameters.File, settings, locked);
                }
                else if (settings is Params)
                {
                    Params parameters = (Params)settings;
                    locked = parameters.Locked && !IgnoreFieldsLock;
                    AddSettingsRows(gridRows, parameters.Name, parameters.File, settings, locked);
                }
                else if (settings.GetType() == typeof(FFSholder))
                {
                    // The plugin provides the title, the most recently saved file and the Locked
                    // flag for this holder.
                    GenericPlugin plugin = (GenericPlugin)((FFSholder)settings).getGenericMeasurement();
                    locked = plugin.Settings.Locked && !IgnoreFieldsLock;
                    AddSettingsRows(gridRows, plugin.getName(), plugin.getRecentSaveFile(), settings, locked);
                }
            }

            // Shrinking to zero first discards every cell from the previous build before the grid
            // is sized for the new rows.
            this.gridSettings.Redim(0, 0);
            int row = 0;

            //set the grid dimensions
            this.gridSettings.Redim(gridRows.Count, 3);
            this.gridSettings.Columns[0].AutoSizeMode = SourceGrid2.AutoSizeMode.None;
            this.gridSettings.Columns[2].AutoSizeMode = SourceGrid2.AutoSizeMode.None;
            // Narrow enough for just the lock icon when the last item is locked, otherwise 45
            // pixels.
            if (locked)
                this.gridSettings.Columns[2].Width = Icons.LOCK.Width;
            else
                this.gridSettings.Columns[2].Width = 45;

            foreach (ArrayList gridRow in gridRows)
            {
                int col = 0;
                foreach (SourceGrid2.Cells.Real.Cell cellInRow in gridRow)
                {
                    // A title row holds one cell with ColumnSpan 3, so only column 0 of that row
                    // is assigned.
                    this.gridSettings[row, col++] = cellInRow;
                }
                row++;
            }
            this.gridSettings.Columns[0].AutoSizeMode = SourceGrid2.AutoSizeMode.None;
            // Autosizes rows and columns to their content, then stretches columns to fill the
            // control's width.
            this.gridSettings.AutoSizeAll();
            this.gridSettings.StretchColumnsToFitWidth();
        }

        /// <summary>
        /// Falls back to the key itself when no resource exists, so an item name with no
        /// translation appears as is.
        /// </summary>
        private string GetText(string key)
        {
            string text = resources.GetString(key);
            if (text == null)
                text = key;
            return text;
        }

        /// <summary>
        /// Looks up key + "_tooltip" and returns an empty string when that entry is absent.
        /// </summary>
        private string GetToolTip(string key)
        {
            string text = resources.GetString(key + "_tooltip");
            if (text == null)
                return "";
            return text;
        }

        /// <summary>
        /// Appends exactly two rows to gridRows: the title row, then a row of label, file cell and
        /// open cell.
        /// </summary>
        void AddSettingsRows(ArrayList gridRows, string title, string file, object settings, bool locked)
        {
            // Applies the override again, so a locked value passed in still becomes false while
            // IgnoreFieldsLock is set.
            locked = locked && !IgnoreFieldsLock;

            //title row spanning all columns
            SourceGrid2.VisualModels.Common titleVisual = new SourceGrid2.VisualModels.Common(false);
            titleVisual.BackColor = GUIColors.TableTitleCellColor;
            titleVisual.ForeColor = GUIColors.TableTitleCellFontColor;
            titleVisual.TextAlignment = ContentAlignment.MiddleCenter;

            ArrayList gridRow = new ArrayList();
            Cell cell = new Cell(GetText(title), null, titleVisual);
            cell.ColumnSpan = 3;
            gridRow.Add(cell);
            gridRows.Add(gridRow);

            //file row
            gridRow = new ArrayList();
            cell = new Cell(GetText("File"), null, boldVisual);
            gridRow.Add(cell);

            // FFSholder items get a file choice that offers the current file or the "None" entry;
            // other kinds show plain text.
            if (settings.GetType() == typeof(FFSholder))
            {
                FFSholder holder = (FFSholder)settings;
                ArrayList files = new ArrayList();
                // Only the file name is listed, e.g. "dir/a.fct" becomes "a.fct"; with no file the
                // list is just the "None" entry, so that entry is shown first.
                if (file != "")
                    files.Add(Path.GetFileName(file));
                // Read straight from resources without the GetText fallback; RemoveSettings
                // compares against this same lookup.
                files.Add(resources.GetString("None"));
                object[] items = files.ToArray();

                if (locked)
                {
                    // A locked holder shows its first entry as plain text, with no way to change
                    // it.
                    cell = NewTextCell(items[0].ToString(), locked);
                }
                else
                {
                    // The combo box starts on the first entry and offers the whole list as its
                    // choices.
                    cell = new SourceGrid2.Cells.Real.ComboBox(items[0], typeof(string), items, true);
                    ((IValidator)cell.DataModel).AllowStringConversion = false;
                    // Editing starts on a single click, and RemoveSettings reacts when that edit
                    // ends.
                    cell.EditableMode = EditableMode.SingleClick;
                    cell.Behaviors.Add(new RemoveSettings(holder, this));
                }
                gridRow.Add(cell);
            }
            else
            {
                // For Params and DeviceSettings the full file string is shown, not only the file
                // name.
                cell = NewTextCell(file, locked);
                gridRow.Add(cell);
            }

            // Column 2 is added for every item, locked or not.
            cell = NewOpenCell(settings, locked);
            gridRow.Add(cell);
            gridRows.Add(gridRow);
        }

        /// <summary>
        /// Makes a text cell that uses the shared boldVisual.
        /// </summary>
        private Cell NewTextCell(string text, bool locked)
        {
            return new Cell(text, null, boldVisual);
        }

        /// <summary>
        /// A locked cell only shows the lock image and has no behavior attached, so clicking it
        /// does nothing. An unlocked cell shows the folder icon, has an "Open" tooltip and opens
        /// the matching dialog on click.
        /// </summary>
        private Cell NewOpenCell(object settings, bool locked)
        {
            Cell cell = null;
            if (locked)
            {
                cell = new Cell("", null, lockedVisual);
            }
            else
            {
                cell = new Cell("", null, boldVisual);
                cell.TextAlignment = ContentAlignment.MiddleCenter;
                // Replaces the boldVisual given to the constructor with the folder-icon visual.
                cell.VisualModel = iconVisual;
                cell.Behaviors.Add(new ShowFactorsDialog(settings, this));
                cell.ToolTipText = GetText("Open");
            }
            return cell;
        }

        /// <summary>
        /// Changing this does not redraw the grid; call UpdateUI afterwards to rebuild the cells.
        /// </summary>
        public bool IgnoreFieldsLock
        {
            get { return doNotLockPreferencesFields; }
            set { doNotLockPreferencesFields = value; }
        }

        /// <summary>
        /// Only OnClick does anything; every other grid event is ignored.
        /// </summary>
        public class ShowFactorsDialog : SourceGrid2.BehaviorModels.IBehaviorModel
        {
            private object settings;
            private pFactorFiles parent;

            public ShowFactorsDialog(object settings, pFactorFiles parent)
            {
                this.settings = settings;
                this.parent = parent;
            }

            public void OnClick(SourceGrid2.PositionEventArgs e)
            {
                // In each branch a null Settings on the dialog means nothing was returned, and the
                // item stays as it was.
                if (settings is DeviceSettings)
                {
                    DeviceSettings deviceSettings = (DeviceSettings)settings;
                    frmParameterFile dialog = new frmParameterFile(deviceSettings);
                    dialog.ShowDialog();
                    if (dialog.Settings == null)
                        return;
                    // Copies the edited values into the existing Parameters object; this branch
                    // does not call UpdateUI, so the grid keeps showing the old text until the
                    // next rebuild.
                    deviceSettings.Parameters.SetEqualTo(dialog.Settings);
                }
                else if (settings is Params)
                {
                    frmParameterFile dialog = new frmParameterFile((Params)settings);
                    dialog.ShowDialog();
                    if (dialog.Settings == null)
                        return;
                    ((Params)settings).SetEqualTo(dialog.Settings);
                    parent.UpdateUI();
                }
                else if (settings.GetType() == typeof(FFSholder))
                {
                    // The dialog works on the holder directly, so nothing is copied back here and
                    // the grid is only refreshed.
                    frmFactors dialog = new frmFactors((FFSholder)settings);
                    dialog.ShowDialog();
                    if (dialog.Settings == null)
                        return;
                    parent.UpdateUI();
                }
            }

            public void OnMouseDown(SourceGrid2.PositionMouseEventArgs e)
            {
            }

            public void OnMouseUp(SourceGrid2.PositionMouseEventArgs e)
            {
            }

            public void OnKeyDown(SourceGrid2.PositionKeyEventArgs e)
            {
            }

            public void OnKeyUp(SourceGrid2.PositionKeyEventArgs e)
            {
            }

            public void OnMouseEnter(SourceGrid2.PositionEventArgs e)
            {
            }

            public void OnMouseMove(SourceGrid2.PositionMouseEventArgs e)
            {
            }

            public void OnContextMenuPopUp(SourceGrid2.PositionContextMenuEventArgs e)
            {
            }

            public void OnValueChanged(SourceGrid2.PositionEventArgs e)
            {
            }

            public void OnMouseLeave(SourceGrid2.PositionEventArgs e)
            {
            }

            public void OnDoubleClick(SourceGrid2.PositionEventArgs e)
            {
            }

            public void OnKeyPress(SourceGrid2.PositionKeyPressEventArgs e)
            {
            }

            public void OnFocusEntering(SourceGrid2.PositionCancelEventArgs e)
            {
            }

            public void OnFocusEntered(SourceGrid2.PositionEventArgs e)
            {
            }

            public void OnFocusLeaving(SourceGrid2.PositionCancelEventArgs e)
            {
            }

            public void OnFocusLeft(SourceGrid2.PositionEventArgs e)
            {
            }

            public void OnEditStarting(SourceGrid2.PositionCancelEventArgs e)
            {
            }

            public void OnEditEnded(SourceGrid2.PositionCancelEventArgs e)
            {
            }

            public bool CanReceiveFocus
            {
                get { return true; }
            }
        }

        /// <summary>
        /// Only OnEditEnded does anything: it resets the item when its file combo box ends up on
        /// the "None" entry.
        /// </summary>
        public class RemoveSettings : SourceGrid2.BehaviorModels.IBehaviorModel
        {
            private object settings;
            private pFactorFiles parent;

            public RemoveSettings(object settings, pFactorFiles parent)
            {
                this.settings = settings;
                this.parent = parent;
            }

            public void OnClick(SourceGrid2.PositionEventArgs e)
            {
            }

            public void OnMouseDown(SourceGrid2.PositionMouseEventArgs e)
            {
            }

            public void OnMouseUp(SourceGrid2.PositionMouseEventArgs e)
            {
            }

            public void OnKeyDown(SourceGrid2.PositionKeyEventArgs e)
            {
            }

            public void OnKeyUp(SourceGrid2.PositionKeyEventArgs e)
            {
            }

            public void OnMouseEnter(SourceGrid2.PositionEventArgs e)
            {
            }

            public void OnMouseMove(SourceGrid2.PositionMouseEventArgs e)
            {
            }

            public void OnContextMenuPopUp(SourceGrid2.PositionContextMenuEventArgs e)
            {
            }

            public void OnValueChanged(SourceGrid2.PositionEventArgs e)
            {
            }

            public void OnMouseLeave(SourceGrid2.PositionEventArgs e)
            {
            }

            public void OnDoubleClick(SourceGrid2.PositionEventArgs e)
            {
            }

            public void OnKeyPress(SourceGrid2.PositionKeyPressEventArgs e)
            {
            }

            public void OnFocusEntering(SourceGrid2.PositionCancelEventArgs e)
            {
            }

            public void OnFocusEntered(SourceGrid2.PositionEventArgs e)
            {
            }

            public void OnFocusLeaving(SourceGrid2.PositionCancelEventArgs e)
            {
            }

            public void OnFocusLeft(SourceGrid2.PositionEventArgs e)
            {
            }

            public void OnEditStarting(SourceGrid2.PositionCancelEventArgs e)
            {
            }

            public void OnEditEnded(SourceGrid2.PositionCancelEventArgs e)
            {
                // With no settings object there is nothing to reset.
                if (settings == null)
                    return;

                Position position = e.Position;
                int row = position.Row;
                // Reads the cells of the row that was edited; index 1 is the file cell built by
                // AddSettingsRows.
                SourceGrid2.Cells.ICellVirtual[] cells = parent.gridSettings.Rows[row].GetCells();

                // Continues only when the file cell is a combo box whose value equals the resource
                // "None" text; any other choice leaves the item as it is.
                if (cells[1].GetType() != typeof(SourceGrid2.Cells.Real.ComboBox))
                    return;
                if (((SourceGrid2.Cells.Real.ComboBox)cells[1]).Value.ToString() != parent.resources.GetString("None"))
                    return;

                //reset the settings to their defaults
                if (settings is Params)
                {
                    // SettingsFactory supplies a default object of the same type, which is copied
                    // into the existing one so GridData keeps the same reference.
                    Params defaults = (Params)new SettingsFactory().getSettingsOfType(settings);
                    ((Params)settings).SetEqualTo(defaults);
                }
                else if (settings.GetType() == typeof(FFSholder))
                {
                    // A null plugin skips the reset, but the grid is still rebuilt below.
                    GenericPlugin plugin = (GenericPlugin)((FFSholder)settings).getGenericMeasurement();
                    if (plugin != null)
                    {
                        GenericPlugin defaults = (GenericPlugin)new SettingsFactory().getSettingsOfType(plugin);
                        plugin.SetEqualTo(defaults);
                    }
                }
                // Rebuilds the grid so the title, file and combo box reflect the reset values.
                parent.UpdateUI();
            }

            public bool CanReceiveFocus
            {
                get { return true; }
            }
        }
    }
}
