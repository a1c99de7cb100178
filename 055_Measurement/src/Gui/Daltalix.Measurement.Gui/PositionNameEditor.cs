/*
 * Acts as a SourceGrid2 behavior model for a grid cell that holds a position name, linked to one
 * DataRow and to the layout that owns the grid. Two events do work: a value change sets the
 * layout's isModified flag, and the end of an edit copies the cell's current value into the row's
 * "position" column. All other mouse, key and focus callbacks are empty.
 */
using System;
using System.Data;
using System.Windows.Forms;
using SourceGrid2;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Virtual;
using SourceGrid2.Cells.Real;
using SourceGrid2.BehaviorModels;
using System.Runtime.CompilerServices;

namespace Daltalix.Measurement.Gui
{
    public class PositionNameEditor : IBehaviorModel
	{
        /// <summary>
        /// Row that receives the edited value; every write goes to its "position" column.
        /// </summary>
        private readonly DataRow data;
        /// <summary>
        /// Layout whose isModified flag is set on any value change; nothing in this class clears
        /// it.
        /// </summary>
        private readonly BasicMeasurementGUILayout pluginRoot;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PositionNameEditor(DataRow datarow, BasicMeasurementGUILayout pluginRoot)
		{
            data = datarow;
            this.pluginRoot = pluginRoot;
        }

        #region IBehaviorModel Members

        /// <summary>
        /// This and the other empty handlers below exist only to satisfy IBehaviorModel.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnClick(PositionEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseDown(PositionMouseEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseUp(PositionMouseEventArgs e)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnKeyDown(PositionKeyEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnKeyUp(PositionKeyEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseEnter(PositionEventArgs e)
        {
           
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseMove(PositionMouseEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnContextMenuPopUp(PositionContextMenuEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnValueChanged(PositionEventArgs e)
        {
            // Only the flag is raised here; the row itself is written later in OnEditEnded.
            pluginRoot.isModified = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseLeave(PositionEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDoubleClick(PositionEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnKeyPress(PositionKeyPressEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnFocusEntering(PositionCancelEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnFocusEntered(PositionEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnFocusLeaving(PositionCancelEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnFocusLeft(PositionEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEditStarting(PositionCancelEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEditEnded(PositionCancelEventArgs e)
        {

            // A failed write, such as a value the column rejects, is shown as an error message
            // instead of propagating. The edit is not cancelled, so the cell and the row can then
            // differ.
            try
            {
                // The value is read from the cell at the event's position, so one instance can
                // serve any cell it is attached to.
                data["position"] = e.Cell.GetValue(e.Position);
            }
            catch (System.Exception ex)
            {
                Daltalix.Common.Messages.Error(ex.Message);
            }
        }

        /// <summary>
        /// Always true, so the cell can always take focus and start an edit.
        /// </summary>
        public bool CanReceiveFocus
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return true; }
        }
        #endregion

	}
}
