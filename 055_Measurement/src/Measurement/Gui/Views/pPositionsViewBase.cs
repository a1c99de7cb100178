/*
 * Shows measurement positions in a grid and manages the grid's context menu and copy/paste
 * shortcuts. Menu items are created on first use and added to a shared menu collection, and later
 * calls only refresh their localized text. Selected grid rows are mapped to position ids through
 * the "Positions" table, and copy and paste pass those ids to the plugin root. The popup handler
 * enables items based on the selection, whether a measurement is running, and the current
 * position. The data set, grid and grid status are read here but never assigned, so they must be
 * set before the handlers run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Resources;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Measurement.Settings;
using SourceGrid2;
using SourceGrid2.Cells.Real;
using SourceLibrary.Windows.Forms;

namespace Daltalix.Measurement.Gui
{
    public class pPositionsViewBase : UserControl
    {
        #region Protected members
        protected readonly ResourceManager resourceManager;
        #endregion
        protected MenuItemImage copyTracesMenuItem;
        protected DataSet data;
        protected MenuCollection gridcontextMenu;
        protected Grid gridMeasurement;
        protected StandardMeasurementGridStatus measurementGridStatus;
        protected MenuItemImage pasteTracesMenuItem;
        private BasicMeasurementGUILayout pluginRoot;
        protected MenuItemImage renameMenuItem;

        public pPositionsViewBase()
        {
            resourceManager = (ResourceManager)Loader.getLanguageResource();
        }

        public MenuCollection GridContextMenu
        {
            get
            {
                // Created on first access so the add-item methods can be called in any order and
                // still share one collection.
                if (gridcontextMenu == null)
                {
                    gridcontextMenu = new MenuCollection();
                }
                return gridcontextMenu;
            }
        }

        public BasicMeasurementGUILayout PluginRoot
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
        /// Guarded by the null check, so calling this again only refreshes the text (for example
        /// after a language change) and never adds a second rename item.
        /// </summary>
        public virtual void AddCustomPositionItemsToContextMenu()
        {
            if (renameMenuItem == null)
            {
                renameMenuItem = new MenuItemImage();
                renameMenuItem.Click += renameMenuItem_Click;
                GridContextMenu.Add(renameMenuItem);
            }
            renameMenuItem.Text = resourceManager.GetString("Rename");
        }

        public virtual void AddAdvancedPositionItemsToContextMenu()
        {
            // Items are only added in advanced mode. If advanced mode is later switched off, items
            // added by an earlier call stay in the menu; this method only stops refreshing their
            // text.
            if (PluginRoot != null && PluginRoot.IsInAdvancedMode())
            {
                if (copyTracesMenuItem == null)
                {
                    copyTracesMenuItem = new MenuItemImage();
                    copyTracesMenuItem.Click += copyTracesMenuItem_Click;
                    GridContextMenu.Add(copyTracesMenuItem);
                }
                copyTracesMenuItem.Text = resourceManager.GetString("Copy");
                if (pasteTracesMenuItem == null)
                {
                    pasteTracesMenuItem = new MenuItemImage();
                    pasteTracesMenuItem.Click += pastenTracesMenuItem_Click;
                    GridContextMenu.Add(pasteTracesMenuItem);
                }
                pasteTracesMenuItem.Text = resourceManager.GetString("Paste");
            }
        }

        private void pastenTracesMenuItem_Click(object e, EventArgs o)
        {
            PasteTraces();
        }

        private void copyTracesMenuItem_Click(object e, EventArgs o)
        {
            CopyTraces();
        }

        /// <summary>
        /// Ctrl+V is tested before Ctrl+C. Each branch returns, so one key press triggers at most
        /// one action.
        /// </summary>
        protected void gridMeasurement_KeyDown(object sender, KeyEventArgs e)
        {
            // ctrl - v
            if ((e.Control) && (e.KeyCode == Keys.V))
            {
                PasteTraces();
                return;
            }
            // ctrl - c
            if ((e.Control) && (e.KeyCode == Keys.C))
            {
                CopyTraces();
                return;
            }
        }

        /// <summary>
        /// Converts the untyped id list into a typed list for the plugin root. An empty selection
        /// still calls CopyPositions, with an empty list.
        /// </summary>
        private void CopyTraces()
        {
            if (PluginRoot == null)
            {
                return;
            }
            List<string> positions = new List<string>();
            foreach (string positionID in GetSelectedPositionIds())
            {
                positions.Add(positionID);
            }
            PluginRoot.CopyPositions(positions);
        }

        private void PasteTraces()
        {
            if (PluginRoot == null)
            {
                return;
            }
            List<string> positions = new List<string>();
            foreach (string positionID in GetSelectedPositionIds())
            {
                positions.Add(positionID);
            }
            PluginRoot.PastePositions(positions);
        }

        private void renameMenuItem_Click(object e, EventArgs o)
        {
            StartSelectedPositionNameEditing();
        }

        protected void StartSelectedPositionNameEditing()
        {
            // Edits the first cell of the first selected row, which holds the position name. Any
            // failure while starting the edit is logged rather than thrown to the UI.
            if (gridMeasurement.Selection.Count > 0)
            {
                try
                {
                    Cell cell = (Cell) gridMeasurement.Selection.SelectedRows[0].GetCells()[0];
                    cell.StartEdit(new Position(cell.Row, cell.Column), cell.Value);
                }
                catch (Exception ex)
                {
                    Log.Error("Position name editing error", ex);
                }
            }
        }

        /// <summary>
        /// Turns each selected grid row index into a row of the "Positions" table and reads its
        /// "id" column. Indices outside the table are skipped: with 3 table rows and rows 1 and 5
        /// selected, only row 1's id is returned. Returns an empty list when no data set is
        /// assigned.
        /// </summary>
        public virtual ArrayList GetSelectedPositionIds()
        {
            ArrayList values = new ArrayList();
            if (data != null)
            {
                DataTable table = data.Tables["Positions"];
                RowInfo[] selectedRows = gridMeasurement.Selection.SelectedRows;
                for (int r = 0; r < selectedRows.Length; r++)
                {
                    int idx = selectedRows[r].Index;
                    if ((idx >= 0) && (idx < table.Rows.Count))
                    {
                        string id = (string) table.Rows[idx]["id"];
                        values.Add(id);
                    }
                }
            }
            return values;
        }

        public void SetFocusToMeasurementTable()
        {
            try
            {
                // An IndexOutOfRangeException from a stored row that no longer exists is ignored,
                // so focusing fails silently.
                gridMeasurement.SetFocusCell(new Position(measurementGridStatus.CurrentPositionsTableRow, 0));
            }
            catch (IndexOutOfRangeException)
            {
            }
        }

        protected virtual void ContextMenu_Popup(object sender, EventArgs e)
        {
            string current = measurementGridStatus.CurrentPositionID;
            DataTable table = data.Tables["Positions"];
            // The DataTableCollection indexer returns null for a missing table name, so a missing
            // table or no current position leaves every item's state unchanged.
            if ((table == null) || (current == null))
            {
                return;
            }
            // Rename is considered only when exactly one row is selected and it maps into the
            // table. Enabling depends on the current position id, not on the selected row.
            if ((gridMeasurement.Selection.Count == 1)
                && (gridMeasurement.Selection.SelectedRows[0].Index < table.Rows.Count)
                && (renameMenuItem != null))
            {
                renameMenuItem.Enabled = false;
                if ((PluginRoot != null) && (!PluginRoot.MeasurementRunning)
                    && (current.StartsWith("Measurement")))
                {
                    renameMenuItem.Enabled = true;
                }
            }
            // With nothing selected, the method returns here, so the copy and paste items keep
            // whatever enabled state they had from the last popup.
            if (gridMeasurement.Selection.Count < 1)
            {
                return;
            }
            if (copyTracesMenuItem != null)
            {
                copyTracesMenuItem.Enabled = false;
                // Copy is allowed only when the current position has at least one trace number.
                if ((PluginRoot != null) && (!PluginRoot.MeasurementRunning)
                    && (Daltalix.Measurement.Settings.Data.GetTraceNumbersForPosition(data, current).Count > 0))
                {
                    copyTracesMenuItem.Enabled = true;
                }
            }
            if (pasteTracesMenuItem != null)
            {
                pasteTracesMenuItem.Enabled = false;
                if ((PluginRoot != null) && (!PluginRoot.MeasurementRunning))
                {
                    // Paste is enabled only when the plugin root holds copied data.
                    pasteTracesMenuItem.Enabled = PluginRoot.GetDataToCopy() != null;
                }
            }
        }
    }
}
