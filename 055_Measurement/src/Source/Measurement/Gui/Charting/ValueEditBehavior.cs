/*
 * Parses a grid cell's text as a double when the user finishes editing it, and stores it into the
 * backing data table. Every other grid event is accepted and ignored. After a successful store it
 * asks the measurement plugin to refresh its UI and tells the user to recalculate results. If
 * parsing or storing throws, it shows the error and reopens the editor on the same cell.
 */
using System;
using SourceGrid2;
using SourceGrid2.Cells;

namespace Daltalix.Measurement.Gui.Charting
{
	internal class ValueEditBehavior : SourceGrid2.BehaviorModels.IBehaviorModel
	{
		private readonly Daltalix.Common.DataTablesView dataTable;
		private readonly GridVirtual grid;
		private readonly Daltalix.Plugins.IMeasurement pluginRoot;

        public ValueEditBehavior(GridVirtual grid, Daltalix.Common.DataTablesView data, Daltalix.Plugins.IMeasurement pluginRoot)
		{
			this.grid = grid;
			this.dataTable = data;
			this.pluginRoot = pluginRoot;
		}

		#region IBehaviorModel Members		
		public void OnClick(PositionEventArgs e)
		{
		}

		public void OnMouseDown(PositionMouseEventArgs e)
		{
		}

		public void OnMouseUp(PositionMouseEventArgs e)
		{
		}

		public void OnKeyDown(PositionKeyEventArgs e)
		{
		}

		public void OnKeyUp(PositionKeyEventArgs e)
		{
		}

		public void OnMouseEnter(PositionEventArgs e)
		{
		}

		public void OnMouseMove(PositionMouseEventArgs e)
		{
		}

		public void OnContextMenuPopUp(PositionContextMenuEventArgs e)
		{
		}

		public void OnValueChanged(PositionEventArgs e)
		{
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

		public void OnEditEnded(PositionCancelEventArgs e)
		{
			int column = e.Position.Column;
			int row = e.Position.Row;
			
			var cs = grid.Rows[row].GetCells();

			// Stays null if parsing throws, so the reopened editor then starts with no value.
			object val = null;
			var cell = cs[column];
			
			try
			{
				var p = new Position(row, column);
				// Goes through the text form, so "3.5" becomes 3.5, while text such as "abc"
				// throws FormatException and a null cell value throws on ToString.
				val = double.Parse(cell.GetValue(p).ToString());
				// Grid row r maps to table row r - 1, so grid row 1 edits table row 0, while
				// columns match one to one.
				dataTable.Rows[row - 1][column] = val;
                dataTable.SetValue(row - 1, column, val);

                // With no plugin the UI refresh is skipped, but the message is still shown.
                if ((pluginRoot != null))
                {
                    pluginRoot.updateUI();
                }

                Daltalix.Common.Messages.Info("Results recalculation would be appriciated after measurement value manipulation.");
			}
			catch (Exception ex)
			{
				Daltalix.Common.Messages.Error(ex.Message);
				// Reopens editing at the same position so the user can correct the entry.
				cell.StartEdit(new Position(row, column), val);
			}
		}
		public bool CanReceiveFocus { get { return true; } }

		#endregion
	}
}
