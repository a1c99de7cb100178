/*
 * Writes a value edited in a virtual grid cell back into the DataTablesView as a number, then
 * refreshes the measurement display. Every grid event handler is empty except OnEditEnded. That
 * handler parses the cell's text as a double, stores it in the matching view row and asks for a UI
 * update. On failure it shows the error and reopens the editor on the same cell.
 */
using System;
using System.Windows.Forms;
using Daltalix.Common;
using SourceGrid2.BehaviorModels;
using System.Data;
using Daltalix.Plugins;
using SourceGrid2;

namespace Daltalix.Measurement.Gui
{
    class GoToRow : IBehaviorModel
    {
        #region Constructors
        /// <summary>
        /// Held as object and cast to GridVirtual when OnEditEnded looks up the edited cell.
        /// </summary>
        private readonly object m_grid;
        private readonly DataTablesView m_dataTablesView;
        private readonly IMeasurement m_measurement;

        public GoToRow(SourceGrid2.GridVirtual grid, DataTablesView dataTablesView, IMeasurement measurement)
        {
            m_grid = grid;
            m_dataTablesView = dataTablesView;
            m_measurement = measurement;
        }

        #endregion

        #region IBehaviorModel Members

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
            Position pos = ((PositionEventArgs)e).Position;
            int newColumn = pos.Column;
            int newRow = pos.Row;

            SourceGrid2.Cells.ICellVirtual cell = ((SourceGrid2.GridVirtual)m_grid).Rows[newRow].GetCells()[newColumn];
            object value = null;

            try
            {

                Position newPosition = new Position(newRow, newColumn);

                // Parsing the cell text as a double means a non-numeric entry throws here and goes
                // to the catch block before the view is changed.
                value = Double.Parse(cell.GetValue(newPosition).ToString());

                // Grid row N maps to view row N - 1, so an edit on grid row 3 lands in view row 2,
                // while the column index is used unchanged. The row cell is assigned directly and
                // SetValue is then called with the same value.
                m_dataTablesView.Rows[newRow - 1][newColumn] = value;

                m_dataTablesView.SetValue(newRow - 1, newColumn, value);

                if (m_measurement != null)
                {
                    m_measurement.updateUI();
                }

                Messages.Info("Results recalculation would be appriciated after measurement value manipulation.");
            }
            catch (Exception exc)
            {
                Messages.Error(exc.Message);
                // Reopens editing on the failed cell. The value passed is still null when the
                // parse threw, or the parsed double when a later step failed.
                cell.StartEdit(new Position(newRow, newColumn), value);
            }
        }

        public bool CanReceiveFocus
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
