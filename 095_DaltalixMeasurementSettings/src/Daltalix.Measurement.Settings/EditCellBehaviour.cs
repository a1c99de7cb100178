using Daltalix.Common;
using SourceGrid2;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Virtual;
using System;
using System.Data;
using System.Windows.Forms;
using Daltalix.Measurement.Common;
namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// Binds one grid cell to an XML settings parameter. Only OnEditEnded acts: it writes the
    /// edited text into the parameter and redisplays it.
    /// </summary>
    public class ValueEditBehaviorXML : SourceGrid2.BehaviorModels.IBehaviorModel
    {
        private readonly ParameterChangedEventHandler externalHandler = null;

        private readonly Grid grid = null;
        private readonly SettingsParameterWrapper xmlElement = null; //value or attribute
        private System.Resources.ResourceManager rm;

        public ValueEditBehaviorXML(Grid grid, SettingsParameterWrapper xmlElement)
            : this(grid, xmlElement, null)
        { }

        /// <summary>
        /// externalHandler may be null, in which case no change notification is raised.
        /// </summary>
        public ValueEditBehaviorXML(Grid grid, SettingsParameterWrapper xmlElement, ParameterChangedEventHandler externalHandler)
        {
            this.xmlElement = xmlElement;
            this.grid = grid;
            this.externalHandler = externalHandler;
            rm = Daltalix.Common.Loader.getLanguageResource();
        }

        #region IBehaviorModel Members

        // Called after user clicks on any of a cell within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnClick(PositionEventArgs e)
        {
        }

        // Called when mouse button is pressed down any of a cell within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnMouseDown(PositionMouseEventArgs e)
        {
        }


        // Called when mouse button is released anywhere within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnMouseUp(PositionMouseEventArgs e)
        {
        }


        // Called when a keyboard key is pressed down within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnKeyDown(PositionKeyEventArgs e)
        {
        }


        // Called when a keyboard key is released within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnKeyUp(PositionKeyEventArgs e)
        {
        }


        // Called when mouse enters any of a cell within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnMouseEnter(PositionEventArgs e)
        {
        }

        // Called when mouse moves anywhere within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnMouseMove(PositionMouseEventArgs e)
        {
        }


        // Called when the context menu popups within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnContextMenuPopUp(PositionContextMenuEventArgs e)
        {
        }


        // Called when value of cell has changed.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnValueChanged(PositionEventArgs e)
        {
        }


        // Called when mouse leaves a cell within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnMouseLeave(PositionEventArgs e)
        {
        }


        // Called when user double clicks on any of a cell within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnDoubleClick(PositionEventArgs e)
        {
        }

        
        // Called when a cell within the grid receives a keypress
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnKeyPress(PositionKeyPressEventArgs e)
        {
        }

        // Called when a cell is received focus.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        // Event is cancellable
        public void OnFocusEntering(PositionCancelEventArgs e)
        {
        }

        // Called when a cell is received focus.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnFocusEntered(PositionEventArgs e)
        {
        }

        // Called when a cell is losing focus.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        // Event is cancellable
        public void OnFocusLeaving(PositionCancelEventArgs e)
        {
        }

        // Called when a cell has lost focus.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnFocusLeft(PositionEventArgs e)
        {
        }

        public void OnEditStarting(PositionCancelEventArgs e)
        {

        }

        public void OnEditEnded(PositionCancelEventArgs e)
        {
            int col = 0, row = 0;
            Position pos = e.Position;
            col = pos.Column; 
            row = pos.Row;

            // This assumes the grid is a GridVirtual and its rows are RowInfo. Any other type
            // throws InvalidCastException here, before the try block.
            var currentRow = ((GridVirtual)grid).Rows[row];
            var cells = ((RowInfo)currentRow).GetCells();

            object value = null;
            ICellVirtual cell = (ICellVirtual)cells[col];
            try
            {
                value = cell.GetValue(new Position(row, col));

                // An empty cell is stored as an empty string, not null.
                if (value != null)
                    value = value.ToString();
                else
                    value = string.Empty;
                value = Utils.ConveniencyFormatingHandler(value, this.xmlElement);

                // The parameter receives the formatted value without the added space. The space
                // between number and unit is only for the displayed cell.
                this.xmlElement.Value = value;

                value = UnitConversion.PutSpaceBetweenValueAndUnit(value.ToString());
                cell.SetValue(new Position(row, col), value);

                //fire the event (to update view)
                if (externalHandler != null)
                {
                    // Listeners are notified only after the parameter holds the new value.
                    externalHandler(this, new ParameterChangedEventArgs(this.xmlElement));
                }
                ((GridVirtual)grid).SetFocusCell(new Position(row, col));
            }
            catch (Exception ex)
            {
                // On failure, the error is shown and logged, and the cell reopens for editing with
                // the text so the user can correct it.
                Daltalix.Common.Messages.Error(ex.Message);
                Daltalix.Common.Log.Error("Problem in ValueEditBehaviorXML", ex);
                cell.StartEdit(new Position(row, col), value.ToString());
            }

        }

        public bool CanReceiveFocus { get { return true; } }

        #endregion
    }


    /// <summary>
    /// Writes edited grid values into a DataTable as numbers in the basic unit and raises a shared
    /// modified flag.
    /// </summary>
    public class EditCellBehaviour : SourceGrid2.BehaviorModels.IBehaviorModel
    {
        private readonly SourceGrid2.Grid grid = null;
        private readonly Daltalix.Common.ValueWrapper valueModified;
        private readonly int realColumn = int.MinValue;
        private readonly DataTable table;
        private readonly UnitConversion unit;

        /// <summary>
        /// Without realcol, realColumn stays int.MinValue, so the grid column is used directly. The
        /// modified flag here is private and no caller sees it.
        /// </summary>
        public EditCellBehaviour(SourceGrid2.Grid grid, DataTable table)
        {
            this.grid = grid;
            this.table = table;
            this.unit = new UnitConversion();
            this.valueModified = new Daltalix.Common.ValueWrapper(false);
        }
        /// <summary>
        /// The modified wrapper is shared with the caller, which reads it to learn that the table
        /// changed.
        /// </summary>
        public EditCellBehaviour(SourceGrid2.Grid grid, DataTable table, int realcol, Daltalix.Common.ValueWrapper modified)
        {
            this.grid = grid;
            this.table = table;
            this.realColumn = realcol;
            this.unit = new UnitConversion();
            this.valueModified = modified;
        }
        #region IBehaviorModel Members

        // Called after user clicks on any of a cell within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnClick(PositionEventArgs e)
        {

        }

        // Called when mouse button is pressed down any of a cell within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnMouseDown(PositionMouseEventArgs e)
        {

        }


        // Called when mouse button is released anywhere within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnMouseUp(PositionMouseEventArgs e)
        {

        }


        // Called when a keyboard key is pressed down within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnKeyDown(PositionKeyEventArgs e)
        {

        }


        // Called when a keyboard key is released within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnKeyUp(PositionKeyEventArgs e)
        {

        }


        // Called when mouse enters any of a cell within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnMouseEnter(PositionEventArgs e)
        {


        }

        // Called when mouse moves anywhere within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnMouseMove(PositionMouseEventArgs e)
        {
        }


        // Called when the context menu popups within the grid.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnContextMenuPopUp(PositionContextMenuEventArgs e)
        {
        }


        // Called when value of cell has changed.
        // Actions
        // - no action: respond with no changes
        // - handle action: do whatever required, and OPTIONALLY consume the event
        //   i.e. preventing further processing by other behaviors
        public void OnValueChanged(PositionEventArgs e)
        {
            // An empty cell stores NaN. A value that fails conversion returns early, leaving both
            // the table and the modified flag unchanged.
            object value = null;
            double set = double.NaN;
            int row;
            int col;

            value = e.Cell.GetValue(e.Position);

            if (value != null)
            {
                try
                {
                    set = unit.ConvertToBasicUnit(value, null);
                }
                catch (Exception)
                {
                    return;
                }
            }
            else
                set = double.NaN;

            Position position = e.Position;
            col = position.Column;
            row = position.Row;

            // A realColumn of 0 or more sends every edit to that table column, whatever grid
            // column was edited.
            if (this.realColumn > -1)
                col = this.realColumn;

            // Grid columns beyond the table's columns are ignored.
            if (col >= this.table.Columns.Count)
                return;

            // Grid rows are offset by one from table rows. Example: grid row 1 writes table row 0.
            this.table.Rows[row - 1][col] = set;

            this.valueModified.Value = true;
        }

        public void OnMouseLeave(PositionEventArgs e)
        {
        }

        public void OnDoubleClick(PositionEventArgs e)
        {
        }

        public void OnKeyPress(PositionKeyPressEventArgs e)
        {
        }

        public void OnFocusEntering(PositionCancelEventArgs e)
        {
        }

        public void OnFocusEntered(PositionEventArgs e)
        {
        }

        public void OnFocusLeaving(PositionCancelEventArgs e)
        {
        }

        public void OnFocusLeft(PositionEventArgs e)
        {
        }

        public void OnEditStarting(PositionCancelEventArgs e)
        {
        }

        /// <summary>
        /// Only validates the entered text. The converted number is discarded, and on failure the
        /// error is shown and the editor reopens with the text.
        /// </summary>
        public void OnEditEnded(PositionCancelEventArgs e)
        {
            double set = double.NaN;
            object value = null;
            try
            {
                Position position = e.Position;

                value = e.Cell.GetValue(position);
                set = unit.ConvertToBasicUnit(value, null);
            }
            catch (Exception ex)
            {
                Daltalix.Common.Messages.Error(ex.Message);
                e.Cell.StartEdit(e.Position, Convert.ToString(value));
            }
        }

        public bool CanReceiveFocus { get { return true; } }

        #endregion
    }
}
