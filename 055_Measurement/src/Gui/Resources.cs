using System.Drawing;
using Daltalix.Common;

namespace Daltalix.Measurement.Gui
{
    /// <summary>
    /// Images of this assembly: the arrows of the panels' collapse buttons (the same arrows as the other panels).
    /// </summary>
    public static class Resources
    {
        public static Image arrow_left
        {
            get { return Icons.ARROW_LEFT1; }
        }

        public static Image arrow_right
        {
            get { return Icons.ARROW_RIGHT1; }
        }
    }
}
