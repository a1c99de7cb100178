// Stand-in for SourceGrid2: a list of menu items for the grid's right-click menu.
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace SourceGrid2
{
    public class MenuCollection : Collection<MenuItem>
    {
    }
}
