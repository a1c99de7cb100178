/*
 * Starts renaming the selected position when a grid click comes a set time after the previous
 * click, running the base click handling first.
 */
using System;

namespace Daltalix.Measurement.Gui
{
    public class pPositionsViewCustomPosition : pPositionsView
    {
        private long slowClickMinTime;
        private long slowClickMaxTime;
        private long lastClickTime;

        protected override void gridMeasurement_Click(object sender, EventArgs e)
        {
            base.gridMeasurement_Click(sender, e);

            if (RenameOnClick())
            {
                StartSelectedPositionNameEditing();
            }
        }

        protected bool RenameOnClick()
        {
            TimeSpan timeSpan = new TimeSpan(DateTime.UtcNow.Ticks);
            // Clicks at 1000 ms and then 1600 ms give 600; because lastClickTime starts at 0, the
            // first click measures from the DateTime epoch.
            long timeElapsed = (long) timeSpan.TotalMilliseconds - lastClickTime;
            // Updated on every click, renaming or not, so each click is timed against the one just
            // before it.
            lastClickTime = (long) timeSpan.TotalMilliseconds;
            Console.Out.WriteLine("ms: " + timeElapsed);
            // Both bounds are exclusive: an elapsed time equal to either one returns false.
            if (timeElapsed > slowClickMinTime && timeElapsed < slowClickMaxTime)
            {
                return true;
            }

            return false;
        }
    }
}
