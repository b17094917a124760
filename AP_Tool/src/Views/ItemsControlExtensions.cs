/*
 * Scrolls an ItemsControl so that an item sits in the middle of the view. If
 * TryScrollToCenterOfView reports it could not do so yet, a ListBox first brings the item into
 * view. A second attempt is then queued for after loading.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using AP_Tool.ObjectModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit;
using AP_Tool.ViewModels;
using Zallevia.CustomControls;


namespace AP_Tool.Views
{
    public static partial class ItemsControlExtensions
    {
        public static void ScrollToCenterOfView(this ItemsControl itemsControl, object item)
        {
            // Scroll immediately if possible
            if (!TryScrollToCenterOfView(itemsControl, item))
            {

                // Otherwise wait until everything is loaded, then scroll
                if (itemsControl is ListBox)
                    ((ListBox)itemsControl).ScrollIntoView(item);

                // Loaded priority runs the retry after pending layout and loading work, when the
                // item's container is more likely to exist. The result of this second attempt is
                // ignored.
                itemsControl.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                (Action)(() => TryScrollToCenterOfView(itemsControl, item)));
            }
        }

        /// <summary>
        /// Offset that puts a point in the middle of the viewport, clamped to the scrollable range.
        /// Example: with viewport 200 and extent 1000, center 500 gives 400, center 50 gives 0, and
        /// center 950 gives 850, which is clamped to 800.
        /// </summary>
        private static double CenteringOffset(double center, double viewport, double extent)
        {
            return Math.Min(extent - viewport, Math.Max(0, center - viewport / 2));
        }

        private static DependencyObject FirstVisualChild(Visual visual)
        {
            // Returns the first visual child of the element, or null when it has no children.
            if (visual == null) return null;
            if (VisualTreeHelper.GetChildrenCount(visual) == 0) return null;
            return VisualTreeHelper.GetChild(visual, 0);
        }
    }
}
