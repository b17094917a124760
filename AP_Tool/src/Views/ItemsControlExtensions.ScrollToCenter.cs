using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace AP_Tool.Views
{
    public static partial class ItemsControlExtensions
    {
        /// <summary>
        /// Scrolls the item's container to the middle of the viewport. Returns false while the
        /// item has no container yet or the control has no scroll viewer around its items.
        /// </summary>
        private static bool TryScrollToCenterOfView(this ItemsControl itemsControl, object item)
        {
            UIElement container = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
            if (container == null) return false;

            ScrollContentPresenter presenter = null;
            for (Visual visual = container; visual != null && visual != itemsControl; visual = VisualTreeHelper.GetParent(visual) as Visual)
            {
                presenter = visual as ScrollContentPresenter;
                if (presenter != null) break;
            }
            if (presenter == null) return false;

            // With logical scrolling the items panel does the scrolling, otherwise the presenter.
            IScrollInfo scrollInfo = !presenter.CanContentScroll ? presenter :
                presenter.Content as IScrollInfo ??
                FirstVisualChild(presenter.Content as ItemsPresenter) as IScrollInfo ??
                presenter;

            Size size = container.RenderSize;
            Point center = container.TransformToAncestor((Visual)scrollInfo).Transform(new Point(size.Width / 2, size.Height / 2));
            center.Y += scrollInfo.VerticalOffset;
            center.X += scrollInfo.HorizontalOffset;

            // A stacking panel scrolls in items, not in pixels: the center is the item's index + 0.5.
            if (scrollInfo is StackPanel || scrollInfo is VirtualizingStackPanel)
            {
                double logicalCenter = itemsControl.ItemContainerGenerator.IndexFromContainer(container) + 0.5;
                Orientation orientation = scrollInfo is StackPanel ? ((StackPanel)scrollInfo).Orientation : ((VirtualizingStackPanel)scrollInfo).Orientation;
                if (orientation == Orientation.Horizontal)
                    center.X = logicalCenter;
                else
                    center.Y = logicalCenter;
            }

            if (scrollInfo.CanVerticallyScroll)
                scrollInfo.SetVerticalOffset(CenteringOffset(center.Y, scrollInfo.ViewportHeight, scrollInfo.ExtentHeight));
            if (scrollInfo.CanHorizontallyScroll)
                scrollInfo.SetHorizontalOffset(CenteringOffset(center.X, scrollInfo.ViewportWidth, scrollInfo.ExtentWidth));
            return true;
        }
    }
}
