/*
 * Provides a positions view that shows a layout picture chosen from the measurement grid status's
 * current position, replacing the inherited picture update.
 */
using Daltalix.Measurement.Gui;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Daltalix.Measurement.Plugins.CableLoss
{
    public class pPositionsView : pPositionsViewCustomPosition
    {
        // Replace the inherited function
        [MethodImpl(MethodImplOptions.NoInlining)]        
        protected override void UpdateMeasurementLayoutPicture()
        {
            picAntennaLayout.Image = MeasurementLayoutImages.GetPictureForPosition(this.measurementGridStatus.CurrentPositionID);
            // Refresh repaints the picture box immediately after the image is swapped.
            picAntennaLayout.Refresh();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]        
        public pPositionsView()
        {
        }
    }
}
