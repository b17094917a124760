/*
 * Lets a view model close a dialog window through a binding: when the attached DialogResult value
 * changes on a Window, that value is copied to the window's DialogResult.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using AP_Tool.ObjectModels;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit;
using AP_Tool.ViewModels;
using Zallevia.CustomControls;

namespace AP_Tool.Views
{
    public static class DialogCloser
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached(
                "DialogResult",
                typeof(bool?),
                typeof(DialogCloser),
                new PropertyMetadata(DialogResultChanged));

        private static void DialogResultChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Only Window targets react. Setting DialogResult on a window shown with ShowDialog
            // closes it with that result.
            if (d is Window window)
                window.DialogResult = e.NewValue as bool?;
        }
        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }
    }
}
