// Stand-in for the maker's outside library Zallevia.CustomWindow: the program's windows derive
// from this plain WPF window.
using System.Windows;

namespace Zallevia.CustomWindow
{
    public class ZalleviaMainWindow : Window
    {
    }
}
