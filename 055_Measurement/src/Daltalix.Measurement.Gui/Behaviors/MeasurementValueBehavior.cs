/*
 * Writes edited grid cell values back into the measurement data view. Only OnEditEnded does any
 * work. It parses the edited cell's value as a double and stores it at the grid row minus one in
 * the DataTablesView. It then refreshes the measurement's UI and tells the user to recalculate. If
 * any step throws, it shows the error and reopens the cell editor.
 */
using SourceGrid2;
using SourceGrid2.BehaviorModels;
using SourceGrid2.Cells;
using System;
using System.Data;
using Daltalix.Common;
using Daltalix.Plugins;

namespace Daltalix.Measurement.Gui.Behaviors
{
    class MeasurementValueBehavior : IBehaviorModel
    {
        readonly DataTablesView dataTablesView;
        readonly GridVirtual grid;
        /// <summary>
        /// May be null; OnEditEnded skips the UI refresh in that case.
        /// </summary>
        readonly IMeasurement measurement;

        

        public MeasurementValueBehavior
        (GridVirtual grid, DataTablesView dataTablesView, IMeasurement measurement)
        {
            this.grid = grid;
            this.dataTablesView = dataTablesView;
            this.measurement = measurement;
        }

        
        /// <summary>
        /// These handlers are empty, so the events they receive have no effect through this
        /// behavior.
        /// </summary>
        public void OnClick(PositionEventArgs e)
        {}

        public void OnMouseDown(PositionMouseEventArgs e) 
        {}

        public void OnMouseUp(PositionMouseEventArgs e)
        {}

        public void OnKeyDown(PositionKeyEventArgs e)
        {}

        public void OnKeyUp(PositionKeyEventArgs e)
        {}

        public void OnMouseEnter(PositionEventArgs e)
        {}

        public void OnMouseMove(PositionMouseEventArgs e)
        {}

        public void OnContextMenuPopUp(PositionContextMenuEventArgs e)
        {}

        public void OnValueChanged(PositionEventArgs e)
        {}

        public void OnMouseLeave(PositionEventArgs e)
        {}

        public void OnDoubleClick(PositionEventArgs e)
        {}

        public void OnKeyPress(PositionKeyPressEventArgs e)
        {}

        public void OnFocusEntering(PositionCancelEventArgs e)
        {}

        public void OnFocusEntered(PositionEventArgs e)
        {}

        public void OnFocusLeaving(PositionCancelEventArgs e)
        {}

        public void OnFocusLeft(PositionEventArgs e)
        {}

        public void OnEditStarting(PositionCancelEventArgs e)
        {}

        public void OnEditEnded(PositionCancelEventArgs e) 
        {
            int column = e.Position.Column;
            int row = e.Position.Row;

            RowInfo.RowInfoCollection rows = grid.Rows;
            // Looks up the edited cell by the event's row and column, so the edit is parsed from
            // that cell.
            ICellVirtual CC = (ICellVirtual)rows[row].GetCells()[column];

            object value = null;
            Position position = e.Position;

            try
            {
                position = new Position(row, column);
                // Double.Parse uses the current culture and throws on text that is not a number.
                // ToString throws when the cell value is null. Either way control goes to the
                // catch block before anything is written.
                value = Double.Parse(CC.GetValue(position).ToString());

                // Grid rows are one ahead of table rows, so an edit in grid row 1 lands in table
                // row 0.
                dataTablesView.Rows[row - 1][column] = value;
                dataTablesView.SetValue(row - 1, column, value);

                if (measurement != null)
                {
                    measurement.updateUI();
                }

                Messages.Info("Results recalculation would be appriciated after measurement value manipulation.");
            }
            catch (Exception ex)
            {
                Messages.Error(ex.Message);
                // Reopens the editor with the last parsed value. That value is still null if
                // parsing failed, and it is the parsed double if a later step threw.
                CC.StartEdit(new Position(row, column), value);
            }
        }

        
        /// <summary>
        /// Always true, so every cell using this behavior can take focus.
        /// </summary>
        public bool CanReceiveFocus
        {
            get { return true; }
        }
    }
}
