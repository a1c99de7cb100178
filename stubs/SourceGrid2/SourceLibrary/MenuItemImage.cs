// Stand-in for SourceLibrary: a menu item (the real one also draws an image beside the text).
using System.Windows.Forms;

namespace SourceLibrary.Windows.Forms
{
    public class MenuItemImage : MenuItem
    {
        public MenuItemImage()
        {
        }
    }
}
