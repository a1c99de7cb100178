/*
 * Overrides three hooks of the base positions view. It shows the left or right layout picture for
 * the current position. It derives the horizontal, vertical, lower and upper checkbox states from
 * the rows of the "Traces" table, and it takes the position IDs from Constants.
 * UpdateSelectionFilter sets the polarization boxes first, because the enable test for the
 * position boxes reads the Checked state they have just been given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Gui;
using System.Windows.Forms;

using Daltalix.Measurement.Common;
using Daltalix.Measurement.Gui.NSA;

namespace Daltalix.Measurement.Plugins.NSA_FAR
{
    public class pPositionsView : Daltalix.Measurement.Gui.NSA.pPositionsView
    {
        protected override void UpdateMeasurementLayoutPicture()
        {
            // AntennaLeft chooses between the left and right image sets, and both are looked up by
            // the current position ID.
            if (measurementGridStatus.AntennaLeft)
            {
                picAntennaLayout.Image = MeasurementLayoutImages.GetLeftPictureForPosition(measurementGridStatus.CurrentPositionID);
            }
            else
            {
                picAntennaLayout.Image = MeasurementLayoutImages.GetRightPictureForPosition(measurementGridStatus.CurrentPositionID);
            }
            // Refresh repaints the picture box right away instead of waiting for a later paint
            // message.
            picAntennaLayout.Refresh();
        }

        protected override void UpdateSelectionFilter()
        {
            // [0] horizontal, [1] vertical, [2] lower, [3] upper
            int[] nSelectedQty=new int[4];
            int nHorizontalQty=0;
            int nVerticalQty=0;
            // If there is no Traces table, the checkboxes keep whatever state they already had.
            if (!Data.Tables.Contains("Traces"))
                return;
            foreach (DataRow oTrace in Data.Tables["Traces"].Rows)
            {
                // Non-default traces count neither toward the totals nor toward the selected
                // counts.
                if (!(bool)oTrace["default"])
                    continue;
                bool bSelected=(bool)oTrace["selected"];
                string sID=(string)oTrace["id"];
                // The ID prefix picks the buckets: H or V for polarization, u or l for upper or
                // lower. Each selected trace adds to one polarization slot and one position slot,
                // and IDs with none of the four prefixes are not counted.
                if (sID.StartsWith("Hu"))
                {
                    if (bSelected)
                    {
                        nSelectedQty[0]++;
                        nSelectedQty[3]++;
                    }
                    nHorizontalQty++;
                }
                else if (sID.StartsWith("Hl"))
                {
                    if (bSelected)
                    {
                        nSelectedQty[0]++;
                        nSelectedQty[2]++;
                    }
                    nHorizontalQty++;
                }
                else if (sID.StartsWith("Vu"))
                {
                    if (bSelected)
                    {
                        nSelectedQty[1]++;
                        nSelectedQty[3]++;
                    }
                    nVerticalQty++;
                }
                else if (sID.StartsWith("Vl"))
                {
                    if (bSelected)
                    {
                        nSelectedQty[1]++;
                        nSelectedQty[2]++;
                    }
                    nVerticalQty++;
                }
            }

            // Example: with 3 default horizontal traces, 2 selected gives Indeterminate, 3 gives
            // Checked and 0 gives Unchecked. ThreeState is turned on only for the partial case.
            if (nSelectedQty[0]>0)
            {
                if (nSelectedQty[0]==nHorizontalQty)
                {
                    chHorizontal.ThreeState=false;
                    chHorizontal.CheckState=CheckState.Checked;
                }
                else
                {
                    chHorizontal.ThreeState=true;
                    chHorizontal.CheckState=CheckState.Indeterminate;
                }
            }
            else
            {
                chHorizontal.ThreeState=false;
                chHorizontal.CheckState=CheckState.Unchecked;
            }

            if (nSelectedQty[1]>0)
            {
                if (nSelectedQty[1]==nVerticalQty)
                {
                    chVertical.ThreeState=false;
                    chVertical.CheckState=CheckState.Checked;
                }
                else
                {
                    chVertical.ThreeState=true;
                    chVertical.CheckState=CheckState.Indeterminate;
                }
            }
            else
            {
                chVertical.ThreeState=false;
                chVertical.CheckState=CheckState.Unchecked;
            }

            // CheckBox.Checked is also true for Indeterminate, so a partial selection still
            // enables the position boxes.
            if (chVertical.Checked || chHorizontal.Checked)
            {
                chLowerPosition.Enabled=true;
                chUpperPosition.Enabled=true;
            }
            else
            {
                chLowerPosition.Enabled=false;
                chUpperPosition.Enabled=false;
            }

            // A position box is checked if any selected default trace has that position; these
            // boxes have no indeterminate state.
            chUpperPosition.CheckState=nSelectedQty[3]>0 ? CheckState.Checked : CheckState.Unchecked;
            chLowerPosition.CheckState=nSelectedQty[2]>0 ? CheckState.Checked : CheckState.Unchecked;
        }

        /// <summary>
        /// The position list comes from the Constants class.
        /// </summary>
        protected override List<string> getPositionIDs()
        {
            return Constants.getPositionIDs();
        }
    }
}
