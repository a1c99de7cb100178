/*
 * Specializes the NSA positions view for this plugin: it shows the antenna layout picture for the
 * current position and side, and it derives the states of the horizontal, vertical, upper and
 * lower filter checkboxes from the selected default traces. Position IDs come from the same
 * Constants list that MeasurementLayoutImages loads pictures from, so the view's positions match
 * the loaded pictures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Daltalix.Measurement.Gui;
using System.Data;

namespace Daltalix.Measurement.Plugins.NSA_SAC
{
    public class pPositionsView : Daltalix.Measurement.Gui.NSA.pPositionsView
    {
        protected override void UpdateMeasurementLayoutPicture()
        {
            // A position without a loaded picture yields null, which leaves the picture box empty.
            if (measurementGridStatus.AntennaLeft)
                picAntennaLayout.Image = MeasurementLayoutImages.GetLeftPictureForPosition(measurementGridStatus.CurrentPositionID);
            else
                picAntennaLayout.Image = MeasurementLayoutImages.GetRightPictureForPosition(measurementGridStatus.CurrentPositionID);

            picAntennaLayout.Refresh();
            
        }

        protected override void UpdateSelectionFilter()
        {
            // [0] horizontal selected, [1] vertical selected, [2] lower selected, [3] upper selected
            int[] tmp = new int[4];

            // Count horizontal and vertical positions
            int totH = 0;
            int totV = 0;
            // Without a Traces table the checkboxes keep their previous states.
            if (!Data.Tables.Contains("Traces"))
                return;

            foreach (DataRow r in Data.Tables["Traces"].Rows)
            {
                // Only default traces count, and the others are left out of both the selected and
                // the total counts.
                if (!(bool)r["default"])
                    continue;

                var selected = (bool)r["selected"];
                var posID = (string)r["id"];
                // Ids are classified by a case-sensitive two-letter prefix: H or V picks the
                // horizontal or vertical counter, and u or l picks the upper or lower counter.
                // Rows with any other prefix are ignored.
                if (posID.StartsWith("Hu"))
                {
                    if (selected)
                    {
                        tmp[0]++;
                        tmp[3]++;
                    }
                    totH++;
                }
                else if (posID.StartsWith("Hl"))
                {
                    if (selected)
                    {
                        tmp[0]++;
                        tmp[2]++;
                    }
                    totH++;
                }
                else if (posID.StartsWith("Vu"))
                {
                    if (selected)
                    {
                        tmp[1]++;
                        tmp[3]++;
                    }
                    totV++;
                }
                else if (posID.StartsWith("Vl"))
                {
                    if (selected)
                    {
                        tmp[1]++;
                        tmp[2]++;
                    }
                    totV++;
                }
            }

            #region LOGIC
            // Is nothing selected?
            if (tmp[0] <= 0)
            {
                // With three default horizontal traces, selecting none gives Unchecked, selecting
                // all three gives Checked, and selecting two gives Indeterminate; ThreeState is
                // turned on only for the mixed case.
                chHorizontal.ThreeState = false;
                chHorizontal.CheckState = CheckState.Unchecked;
            }
            else
            // Are all horizontal traces selected?
            if (tmp[0] == totH)
            {
                chHorizontal.ThreeState = false;
                chHorizontal.CheckState = CheckState.Checked;
            }
            else
            {
                chHorizontal.ThreeState = true;
                chHorizontal.CheckState = CheckState.Indeterminate;
            }

            // The same three-way rule applies to vertical traces, counted against totV.
            if (tmp[1] <= 0)
            {
                chVertical.ThreeState = false;
                chVertical.CheckState = CheckState.Unchecked;
            }
            else
            // Are all vertical traces selected?
            if (tmp[1] == totV)
            {
                chVertical.ThreeState = false;
                chVertical.CheckState = CheckState.Checked;
            }
            else
            {
                chVertical.ThreeState = true;
                chVertical.CheckState = CheckState.Indeterminate;
            }

            // Enable the pos. checkboxes if any hor or vert traces are selected
            if (chVertical.Checked || chHorizontal.Checked)
            {
                // CheckBox.Checked is also true in the Indeterminate state, so a partial
                // horizontal or vertical selection is enough to enable these.
                chLowerPosition.Enabled = true;
                chUpperPosition.Enabled = true;
            }
            else
            {
                chLowerPosition.Enabled = false;
                chUpperPosition.Enabled = false;
            }

            // Show selected state...
            chUpperPosition.CheckState = tmp[3] > 0 ? CheckState.Checked : CheckState.Unchecked;
            // Upper and lower show Checked as soon as one selected trace of either polarization
            // has that position, and they are set even while disabled.
            chLowerPosition.CheckState = tmp[2] > 0 ? CheckState.Checked : CheckState.Unchecked;
            #endregion
        }
        /// <summary>
        /// Supplies the shared position list to the base view.
        /// </summary>
        protected override List<string> getPositionIDs()
        {
            return Constants.getPositionIDs();
        }
            }
}
