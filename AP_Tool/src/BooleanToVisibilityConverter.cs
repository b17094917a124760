/*
 * Passes Visible and Collapsed to the generic boolean converter base.
 */
using System.Windows;

namespace AP_Tool
{
    public sealed class BooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        public BooleanToVisibilityConverter() : base(Visibility.Visible, Visibility.Collapsed) { }

    }
}
