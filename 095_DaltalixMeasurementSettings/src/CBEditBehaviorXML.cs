/*
 * Reacts to the end of a grid cell edit by reading the combo box in that row, normalizing its text
 * and writing the result into a settings parameter wrapper. The grid, the wrapper and the list of
 * display values are fixed at construction. Only OnEditEnded does real work. The key handlers
 * write the key code to the console, and the other handlers do nothing. A display value found in
 * the list is mapped by its index to the wrapper's own Values entry; any other text is stored as
 * typed.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

using SourceGrid2;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Real;
using SourceGrid2.BehaviorModels;


namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// One instance is bound to a single parameter. The values collection must line up index for
    /// index with the wrapper's Values, or the lookup in OnEditEnded picks the wrong entry.
    /// </summary>
    public class CBEditBehaviorXML : IBehaviorModel
    {
        #region Private Variables

        private readonly ParameterChangedEventHandler parameterChangedDelegate;
        private readonly Grid grid ;
        /// <summary>
        /// Display strings offered by the combo box; each edit end copies them into an ArrayList
        /// for the lookup.
        /// </summary>
        private readonly ICollection values;
        private readonly SettingsParameterWrapper xmlElement;

        #endregion


        public CBEditBehaviorXML(Grid grid, SettingsParameterWrapper xmlElement, ICollection values)
        {
            this.values = values;
            this.grid = grid;
            this.xmlElement = xmlElement;
        }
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
            Console.WriteLine("CBEditBehaviour OnKeyDown: " + e.KeyEventArgs.KeyCode);
        }

        public void OnKeyUp(PositionKeyEventArgs e)
        {
            Console.WriteLine("CBEditBehaviour OnKeyUp: " + e.KeyEventArgs.KeyCode);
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
            Console.WriteLine("On edit ended");

            int col = e.Position.Column;
            int row = e.Position.Row;

            // Ends quietly when the position lies past the last row or column.
            if (row >= grid.Rows.Count || col >= grid.Columns.Count)
            {
                return;
            }

            grid.SetFocusCell(new Position(row, col));

            ICellVirtual[] cells = grid.Rows[row].GetCells();

            // The value is always read from column 1 of the edited row, whatever column was
            // edited. The exact-type comparison also rejects any subclass of ComboBox.
            if (cells[1].GetType() != typeof(SourceGrid2.Cells.Real.ComboBox))
            {
                return;
            }

            SourceGrid2.Cells.Real.ComboBox cb = (SourceGrid2.Cells.Real.ComboBox)cells[1];

            // Nothing is written when the wrapper has no Values list or the box holds no value.
            if (xmlElement.Values != null && cb.Value != null)
            {
                string text = cb.Value.ToString();
                // The text is normalized before the lookup so it can match the entries in values;
                // this same text also becomes the tooltip and the new box value.
                text = Utils.ConveniencyFormatingHandler(text, xmlElement).ToString();
                text = Daltalix.Common.UnitConversion.PutSpaceBetweenValueAndUnit(text);
                cb.ToolTipText = text;

                ArrayList VALUES = new ArrayList(this.values);

                if (VALUES.Contains(text))
                {
                    // Example: with values {"10 mV","20 mV"} and text "20 mV", i is 1 and the
                    // wrapper gets Values[1], not the display string.
                    int i = VALUES.IndexOf(text);

                    try
                    {
                        xmlElement.Value = xmlElement.Values[i];

                        cb.Value = text;

                        // Listeners are told only after both the wrapper and the box have been
                        // updated without an exception.
                        if (parameterChangedDelegate != null)
                        {
                            parameterChangedDelegate(this, new ParameterChangedEventArgs(xmlElement));
                        }
                    }
                    catch (Exception ex)
                    {
                        Daltalix.Common.Messages.Error(ex.Message);
                        Daltalix.Common.Log.Error("Gui error", ex);
                    }
                }
                else
                {
                    try
                    {
                        // Free text outside the list is passed to the wrapper unchanged; an
                        // exception from the setter lands in the catch below.
                        xmlElement.Value = text;

                        cb.Value = text;

                        if (parameterChangedDelegate != null)
                        {
                            parameterChangedDelegate(this, new ParameterChangedEventArgs(xmlElement));
                        }
                    }
                    catch (Exception ex)
                    {
                        Daltalix.Common.Messages.Error(ex.Message);
                        // Reopening the editor at the same cell lets the user correct the rejected
                        // text.
                        cb.StartEdit(new Position(row, col));
                    }
                }
            }

        }

        /// <summary>
        /// Always true, so the grid lets the cell take focus.
        /// </summary>
        public bool CanReceiveFocus
        {
            get { return true; }
        }
    }

}
