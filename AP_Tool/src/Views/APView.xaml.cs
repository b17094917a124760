/*
 * Code-behind for a view bound to an APViewModel: it lets the user resize a popup by dragging a
 * Thumb inside it, sets a fixed popup size on a double-click, runs the network model's
 * SortDiagTraceCommand after a grid sort, hides an InfoBox when it loses focus, and opens the
 * health-analysis window. Both Thumb handlers find their popup by walking up the logical Parent
 * chain from the Thumb, and they do nothing when no Popup encloses it.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using AP_Tool.ObjectModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit;
using AP_Tool.ViewModels;
using Zallevia.CustomControls;
using System.Windows.Controls.Primitives;
using AP_Tool.Helper;


namespace AP_Tool.Views
{
    /// <inheritdoc cref="System.Windows.Controls.UserControl" />
    /// <summary>
    /// Interaction logic for APView.xaml
    /// </summary>
    public partial class APView : UserControl
    {
        public APView()
        {
            InitializeComponent();
        }

        public APView(AP_Tool.ViewModels.APViewModel model)
        {
            InitializeComponent();
            // Setting the DataContext after InitializeComponent makes the XAML bindings resolve
            // against this view model.
            this.DataContext = model;
        }

        private void onDragStarted(object sender, DragStartedEventArgs e)
        {
            ((Thumb)sender).Cursor = Cursors.Hand;
        }

        private void onDragDelta(object sender, DragDeltaEventArgs e)
        {
            Popup popup = null;

            Thumb thumb = sender as Thumb;
            if (thumb is null) return;

            // The logical Parent chain is walked because a Popup's content lives in a separate
            // visual tree and reaches the Popup only through its logical parent.
            DependencyObject parent = thumb.Parent;
            while (parent is not null)
            {
                popup = parent as Popup;
                if (popup is not null) break;
                parent = (parent as FrameworkElement).Parent;
            }

            if (popup is null) return;

            // The drag delta is added to the current size, e.g. Width 400 with HorizontalChange
            // -50 gives 350. Both sums must be non-negative or neither side changes, and an unset
            // (NaN) size makes the test fail.
            double yAdjust = popup.Height + e.VerticalChange;
            double xAdjust = popup.Width + e.HorizontalChange;
            if ((xAdjust >= 0) && (yAdjust >= 0))
            {
                popup.Width = xAdjust;
                popup.Height = yAdjust;
            }
        }

        private void onDragCompleted(object sender, DragCompletedEventArgs e)
        {
            ((Thumb)sender).Cursor = null;
        }

        private void CustomDataGrid_Sorted(object sender, RoutedEventArgs e)
        {
            //focus last item when sorted 
            (this.DataContext as APViewModel).MainModel.APNetworkModel.SortDiagTraceCommand.Execute(null);

            // suppresses the event from being routed to ancestors
            e.Handled = true;
        }

        private void CustomDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
        }

        private void Thumb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Popup popup = null;

            Thumb thumb = sender as Thumb;
            if (thumb is null) return;

            DependencyObject parent = thumb.Parent;
            while (parent is not null)
            {
                popup = parent as Popup;
                if (popup is not null) break;
                parent = (parent as FrameworkElement).Parent;
            }

            if (popup is null) return;

            // A double-click sets the popup to a fixed 1200 by 600, whatever its current size.
            popup.Width = 1200;
            popup.Height = 600;
        }

        private void InfoBox_LostFocus(object sender, RoutedEventArgs e)
        {
            (sender as InfoBox).Visibility = Visibility.Hidden;
        }

        private void Health_Analysis_Click(object sender, RoutedEventArgs e)
        {
            var window = new WindowHandler();
            var model = (sender as FrameworkElement).DataContext as APViewModel;
            // The window opens only while the xHealthAnalysisWindowOpen flag is false, so a click
            // while that flag is set does nothing.
            if (model?.MainModel?.APNetworkModel is not null && !model.MainModel.APNetworkModel.xHealthAnalysisWindowOpen)
            {
                window.ShowWindow(model.MainModel.APNetworkModel, 350, 750);
            }
        }
    }
}
