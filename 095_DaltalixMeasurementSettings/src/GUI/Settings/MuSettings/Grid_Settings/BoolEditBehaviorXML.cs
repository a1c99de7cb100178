/*
 * Maps the choice made in a grid row's combo box onto a boolean settings parameter. After an edit
 * ends, OnEditEnded reads the row's second cell and finds where its value sits in the value
 * collection given to the constructor. The first entry writes "False" to the wrapped parameter and
 * any other position writes "True". It then passes the parameter to the external handler, if one
 * was given. All other callbacks do nothing.
 */
using System.Collections.Generic;
using SourceGrid2;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Real;
using System.Collections;

namespace Daltalix.Measurement.Settings
{
    public class BoolEditBehaviorXML : SourceGrid2.BehaviorModels.IBehaviorModel
    {
        readonly ParameterChangedEventHandler _externalParamChanged;
        readonly Grid _grid;
        /// <summary>
        /// Ordered choices offered by the combo box; only whether the selected one comes first
        /// matters.
        /// </summary>
        readonly ICollection _argValues;
        readonly SettingsParameterWrapper _settingsParameter;

        /// <summary>
        /// externalHandler may be null, in which case edits still update the parameter but nobody
        /// is notified.
        /// </summary>
        public BoolEditBehaviorXML(Grid grid, SettingsParameterWrapper xmlElement, ICollection values, ParameterChangedEventHandler externalHandler)
        {
            _grid = grid;
            _argValues = values;
            _settingsParameter = xmlElement;
            _externalParamChanged = externalHandler;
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
            int row = 0;
            row = e.Position.Row;

            ICellVirtual[] cells = _grid.Rows[row].GetCells();
            // The check compares exact types, so a cell of a ComboBox subclass is skipped just
            // like any other cell.
            if (cells[1].GetType() != typeof(ComboBox))
                return;

            ComboBox val = (ComboBox)cells[1];
            int index = 0;
            // Matching uses == on object, so entries match by reference; if nothing matches, index
            // ends at the collection's count and the result is True.
            foreach (object value in _argValues)
            {
                if (value == val.Value)
                    break;
                index++;
            }

            // For values {"Off","On"}, choosing "On" stops the loop at index 1, so the parameter
            // becomes "True".
            bool firstButtonSelected = index == 0;

            if (firstButtonSelected)
            {
                _settingsParameter.Value = bool.FalseString;
                if (_externalParamChanged != null)
                    _externalParamChanged(this, new ParameterChangedEventArgs(_settingsParameter));
            }
            else
            {
                _settingsParameter.Value = bool.TrueString;
                if (_externalParamChanged != null)
                    _externalParamChanged(this, new ParameterChangedEventArgs(_settingsParameter));
            }
        }

        #endregion

        #region IBehaviorModel Members


        public bool CanReceiveFocus
        {
            get
            {
                // Cells using this behavior can always take focus, which the grid needs before an
                // edit can start.
                return true;
            }
        }

        #endregion
    }
}
