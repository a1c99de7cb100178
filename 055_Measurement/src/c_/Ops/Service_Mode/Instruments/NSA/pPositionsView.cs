/*
 * Extends the general position view with a selection-filter tab of four checkboxes, two antenna
 * radio buttons and a "Filter..." grid context-menu entry that opens that tab. Each checkbox click
 * gathers position IDs by prefix from getPositionIDs, passes them with the checkbox state to
 * SetDisplayedPositionTraces, then refills the grid, refreshes the filter checkboxes and raises a
 * data-changed event. The antenna buttons store the choice in measurementGridStatus.AntennaLeft
 * and redraw the layout picture. getPositionIDs returns an empty list here, so the filters match
 * no positions unless a subclass overrides it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Daltalix.Measurement.Settings;

namespace Daltalix.Measurement.Gui.NSA
{
    /// <summary>
    /// position selection window
    /// </summary>
    public partial class pPositionsView : Daltalix.Measurement.Gui.pPositionsView
    {
        /// <summary>
        /// Built by CreateGridContextMenu in the constructor; updateUI sets its text, so it must
        /// exist before updateUI runs.
        /// </summary>
        private SourceLibrary.Windows.Forms.MenuItemImage menuItemFilter;

        public pPositionsView()
        {
            InitializeComponent();
            CreateGridContextMenu();
        }

        #region Overrides

        /// <summary>
        /// update the UI with the current language
        /// </summary>
        public override void updateUI()
        {
            base.updateUI();

            this.tabSelectionFilter.Text = resourceManager.GetString("Selection");
            this.rbAntennaLeft.Text = resourceManager.GetString("AntennaLeft");
            this.rbAntennaRight.Text = resourceManager.GetString("AntennaRight");
            this.menuItemFilter.Text = resourceManager.GetString("Filter") + "...";

            UpdateSelectionFilter();
            // Setting Checked raises CheckedChanged only when the value differs; the handler then
            // writes the same value back and redraws the layout picture.
            this.rbAntennaLeft.Checked = measurementGridStatus.AntennaLeft;
        }

        /// <summary>
        /// create the "filter..." context menu
        /// </summary>
        protected void CreateGridContextMenu()
        {
            menuItemFilter = new SourceLibrary.Windows.Forms.MenuItemImage();
            GridContextMenu.Add(menuItemFilter);
            menuItemFilter.Click += new System.EventHandler(this.menuItemFilter_Click);
        }

        private void menuItemFilter_Click(object sender, EventArgs e)
        {
            // Shrinks the measurement panel so its bottom meets the top of the hidden tab control,
            // e.g. panel at Y=10 and tab control at Y=300 give a height of 290.
            this.pMeasurement.Size = new System.Drawing.Size(this.pMeasurement.Size.Width, this.tabControlHidden.Location.Y - this.pMeasurement.Location.Y);
            this.bHidePicture.ImageIndex = 1;
            this.tabControlHidden.SelectedTab = this.tabSelectionFilter;
        }

        private void chHorizontal_Click(object sender, EventArgs e)
        {
            // With ThreeState on, Checked is true for both the checked and indeterminate states,
            // so only the unchecked state hides traces.
            bool flag = this.chHorizontal.Checked;
            ArrayList posIDs = new ArrayList();
            foreach (string id in getPositionIDs())
            {
                // The single-letter prefix matches every horizontal ID, lower and upper alike.
                if (id.StartsWith("H"))
                {
                    posIDs.Add(id);
                }
            }

            SetDisplayedPositionTraces(flag, posIDs);
            FillGrid();
            UpdateSelectionFilter();
            // A null position ID is passed because the change concerns a group of positions rather
            // than one.
            FireDataChanged(this, new PositionChangedEventArgs((string)null));
        }

        private void chVertical_Click(object sender, EventArgs e)
        {
            bool flag = this.chVertical.Checked;
            ArrayList posIDs = new ArrayList();
            foreach (string id in getPositionIDs())
            {
                if (id.StartsWith("V"))
                {
                    posIDs.Add(id);
                }
            }

            SetDisplayedPositionTraces(flag, posIDs);
            FillGrid();
            UpdateSelectionFilter();
            FireDataChanged(this, new PositionChangedEventArgs((string)null));
        }

        private void chLowerPosition_Click(object sender, EventArgs e)
        {
            bool flag = this.chLowerPosition.Checked;
            ArrayList posIDs = new ArrayList();
            foreach (string id in getPositionIDs())
            {
                // Only orientations whose checkbox is currently checked or indeterminate
                // contribute; e.g. horizontal checked and vertical unchecked collects just IDs
                // starting with "Hl". With neither checked the list stays empty.
                if (this.chHorizontal.Checked && id.StartsWith("Hl"))
                {
                    posIDs.Add(id);
                }
                if (this.chVertical.Checked && id.StartsWith("Vl"))
                {
                    posIDs.Add(id);
                }
            }

            SetDisplayedPositionTraces(flag, posIDs);
            FillGrid();
            UpdateSelectionFilter();
            FireDataChanged(this, new PositionChangedEventArgs((string)null));
        }

        private void chUpperPosition_Click(object sender, EventArgs e)
        {
            bool flag = this.chUpperPosition.Checked;
            ArrayList posIDs = new ArrayList();
            foreach (string id in getPositionIDs())
            {
                if (this.chHorizontal.Checked && id.StartsWith("Hu"))
                {
                    posIDs.Add(id);
                }
                if (this.chVertical.Checked && id.StartsWith("Vu"))
                {
                    posIDs.Add(id);
                }
            }

            SetDisplayedPositionTraces(flag, posIDs);
            FillGrid();
            UpdateSelectionFilter();
            FireDataChanged(this, new PositionChangedEventArgs((string)null));
        }

        private void rbAntennaLeft_CheckedChanged(object sender, EventArgs e)
        {
            measurementGridStatus.AntennaLeft = this.rbAntennaLeft.Checked;
            UpdateMeasurementLayoutPicture();
        }

        private void rbAntennaRight_CheckedChanged(object sender, EventArgs e)
        {
            // Reads the left button on purpose: both buttons sit on the same tab page, so the
            // right one changing means the left one changed the opposite way. A switch fires both
            // handlers, redrawing the picture twice.
            measurementGridStatus.AntennaLeft = this.rbAntennaLeft.Checked;
            UpdateMeasurementLayoutPicture();
        }

        /// <summary>
        /// returns a list of the position ids for the view
        /// </summary>
        /// <returns></returns>
        protected virtual List<string> getPositionIDs()
        {
            // The empty list makes every filter click pass an empty ID list.
            return new List<string>();
        }

        /// <summary>
        /// override this method to create a filter for the visible measurement traces
        /// </summary>
        /// <remarks>Used when the filter is active.</remarks>
        /// <param name="flag">Allow measurement traces to display.</param>
        /// <param name="posIDs">measurement traces which are allowed to be displayed (traceset ids)</param>
        protected override void SetDisplayedPositionTraces(bool flag, IList posIDs)
        {
            // A null list returns before the base class is called.
            if (posIDs == null)
            {
                return;
            }

            base.SetDisplayedPositionTraces(flag, posIDs);

            // Without the "_dsa" table only the base class filtering applies.
            if (!this.Data.Tables.Contains("_dsa"))
            {
                return;
            }

            foreach (DataRow row in this.Data.Tables["_dsa"].Rows)
            {
                string id = (string)row["id"];
                // Stripping the suffix lets a row id such as X_dsa match the plain position ID X.
                id = id.Replace("_dsa", "");

                if (!posIDs.Contains(id))
                {
                    continue;
                }

                // Enabling selects only rows marked default and leaves the others unchanged;
                // disabling clears every matching row.
                if (flag)
                {
                    // make traces visible according to their default setting
                    if ((bool)row["default"])
                    {
                        row["selected"] = true;
                    }
                }
                else
                {
                    row["selected"] = false;
                }
            }
        }

        #endregion
    }
}
