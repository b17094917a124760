// Stand-in for the maker's outside library Zallevia.CustomControls: the program's controls as
// plain WPF controls.
using System.Windows.Controls;

namespace Zallevia.CustomControls
{
    public class InfoBox : ContentControl
    {
    }

    public class ZalleviaTreeView : TreeView
    {
    }
}
