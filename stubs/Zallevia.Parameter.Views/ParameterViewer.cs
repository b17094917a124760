// Stand-in for the maker's outside library Zallevia.Parameter.Views: the parameter viewer as a
// plain WPF content control.
using System.Windows.Controls;

namespace Zallevia.Parameter.Views
{
    public class ParameterViewer : ContentControl
    {
    }
}
