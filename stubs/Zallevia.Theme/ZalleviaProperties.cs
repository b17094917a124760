// Stand-in for the maker's outside library Zallevia.Theme: the attached Icon property a themed
// control shows.
using System.Windows;

namespace Zallevia.Theme
{
    public static class ZalleviaProperties
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.RegisterAttached("Icon", typeof(string), typeof(ZalleviaProperties));

        public static void SetIcon(DependencyObject element, string value)
        {
            element.SetValue(IconProperty, value);
        }
    }
}
