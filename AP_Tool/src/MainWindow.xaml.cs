/*
 * Code-behind for the main window. Both constructors build a MainWindowViewModel, set it as the
 * DataContext and add and select an "AP" tab. The second constructor can also load an export file,
 * and both then start the permission dialog. The remaining handlers do UI work for the XAML. They
 * resize a Popup from a Thumb, control the Timestamp sort direction and forward sorts to the
 * network model's command. They also select all rows in a grid, load a dropped file, open the
 * health analysis window and close tabs.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Zallevia.CustomWindow;
using Zallevia.DialogService;

namespace AP_Tool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ZalleviaMainWindow
    {
        public MainWindowViewModel ViewModel;
        /// <summary>
        /// Starts at Ascending, the enum's default, and is flipped on each Timestamp sort that
        /// begins from an unsorted column.
        /// </summary>
        private ListSortDirection timeSortDirection;
        public bool APChecked { get; set; }
        private IDialogService _dialogService;

        public MainWindow()
        { 
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.InitializeComponent();
            // The view model must exist and be set as DataContext before the tab is created,
            // because the APViewModel is built from it.
            this.ViewModel = new MainWindowViewModel();
            DataContext = ViewModel;
            ViewModel.TabItems.Add(
            new ViewTabItem() { Content = new Views.APView(new ViewModels.APViewModel(ViewModel)), Header = "AP" });
            ViewModel.SelectedTab = ViewModel.TabItems.Last();
            _dialogService = new ZalleviaDialogService();
            // ShowAGB is async void and not awaited, so the constructor returns while the
            // permission dialog is still open.
            ShowAGB();
        }

        public MainWindow(string exportFile)
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.InitializeComponent();
            this.ViewModel = new MainWindowViewModel();
            DataContext = ViewModel;
            ViewModel.TabItems.Add(
            new ViewTabItem() { Content = new Views.APView(new ViewModels.APViewModel(ViewModel)), Header = "AP" });
            ViewModel.SelectedTab = ViewModel.TabItems.Last();
            // A null or empty path, as App passes when only "-log" is given, skips the export
            // load.
            if (exportFile != null && exportFile != "")
            {
                ViewModel.BackstageViewModel.LoadExport(exportFile);
            }
            _dialogService = new ZalleviaDialogService();
            ShowAGB();
        }
        private async void ShowAGB()
        {
            ICustomDialog customDialogViewModel = new Zallevia.DialogService.CustomDialogViewModel();
            Views.CustomAGBView customDialogView = new Views.CustomAGBView(customDialogViewModel);
            customDialogViewModel.Caption = "Permission Notice";
            customDialogViewModel.Content = customDialogView;
            await _dialogService.ShowCustomDialogAsync(customDialogViewModel);
        }
        private void onDragStarted(object sender, DragStartedEventArgs e)
        {
            ((Thumb)sender).Cursor = Cursors.Hand;
        }
        private void onDragDelta(object sender, DragDeltaEventArgs e)
        {
            Popup? popup = null;

            Thumb? thumb = sender as Thumb;
            if (thumb == null) return;

            DependencyObject parent;
            // The walk follows the logical Parent chain upward from the thumb and stops at the
            // first Popup found; if there is none, the drag does nothing.
            for (parent = thumb.Parent; parent != null; parent = (parent as FrameworkElement).Parent)
            {
                popup = parent as Popup;
                if (popup != null) break;
            }

            if (popup == null) return;

            double newHeight = popup.Height + e.VerticalChange;
            double newWidth = popup.Width + e.HorizontalChange;
            // The new size is applied only if neither dimension would go below zero; otherwise the
            // whole drag step is dropped.
            if (newWidth >= 0 && newHeight >= 0)
            {
                popup.Width = newWidth;
                popup.Height = newHeight;
            }
        }
        private void onDragCompleted(object sender, DragCompletedEventArgs e)
        {
            ((Thumb)sender).Cursor = null;
        }

        private void CustomDataGrid_Sorted(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel viewModel = (this.DataContext as MainWindowViewModel);
            // Sorting the grid also runs the current network model's SortDiagTraceCommand, and
            // marking the event handled stops it from bubbling further.
            viewModel.APNetworkModel.SortDiagTraceCommand.Execute(null);
            e.Handled = true;
        }

        private void CustomDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // This applies only to the Timestamp column while it has no direction yet. The column
            // gets the stored direction and the field flips, so successive sorts from an unsorted
            // state take turns. The first preset is Ascending, the next Descending, and so on.
            if (e.Column.SortDirection == null && e.Column.SortMemberPath == "Timestamp")
            {
                e.Column.SortDirection = timeSortDirection;

                if (timeSortDirection == ListSortDirection.Descending)
                {
                    timeSortDirection = ListSortDirection.Ascending;
                }
                else
                {
                    timeSortDirection = ListSortDirection.Descending;
                }
            }
        }

        private void Thumb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.Primitives.Popup? popup = null;

            Thumb? thumb = sender as Thumb;
            if (thumb == null) return;

            for (DependencyObject parent = thumb.Parent; parent != null; parent = (parent as FrameworkElement).Parent)
            {
                popup = parent as Popup;
                if (popup != null) break;
            }

            if (popup == null) return;

            // A double-click on the thumb resets the enclosing popup to a fixed 1200 by 600.
            popup.Width = 1200;
            popup.Height = 600;
        }

        private void Button_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The button's parent must be a Grid whose first child is a ScrollViewer hosting the
            // CustomDataGrid. All rows are then selected and keyboard focus moves to the grid.
            CustomDataGrid pi = (((Grid)((Button)sender).Parent).Children[0] as ScrollViewer).Content as CustomDataGrid;
            pi.SelectAll();
            Keyboard.Focus(pi);
        }

        private void InfoBox_LostFocus(object sender, RoutedEventArgs e)
        {
            (sender as Zallevia.CustomControls.InfoBox).Visibility = Visibility.Hidden;
        }

        private void ZalleviaMainWindow_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // Only the first dropped file is loaded, and the rest are ignored.
                if (files != null && files.Length > 0)
                {
                    MainWindowViewModel wnd = (sender as FrameworkElement).DataContext as MainWindowViewModel;
                    if(wnd!=null)
                    {
                        wnd.BackstageViewModel.LoadExport(files[0]);
                    }
                }
            }
        }

        private void ZalleviaMainWindow_Deactivated(object sender, System.EventArgs e)
        {
            CloseAllPopups();
        }

        private void CloseAllPopups()
        {
        }

        private void Health_Analysis_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WindowHandler wh = new WindowHandler();
            MainWindowViewModel viewModel = (sender as FrameworkElement).DataContext as MainWindowViewModel;
            // The window opens only while xHealthAnalysisWindowOpen is false. WindowHandler sets
            // the flag when it opens the window, so repeat clicks don't open a second one.
            if (viewModel != null && viewModel.APNetworkModel != null && viewModel.APNetworkModel.xHealthAnalysisWindowOpen == false)
            wh.ShowWindow(viewModel.APNetworkModel, 350, 750);
        }
        private void tabItemCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button? btn = sender as Button;
                MainWindowViewModel viewmodel = wndMainWindow.DataContext as MainWindowViewModel;
                if (viewmodel != null && btn != null)
                {
                    // The close button's DataContext is the tab it belongs to. Any exception from
                    // closing is swallowed.
                    viewmodel.CloseTab(btn.DataContext as ViewTabItem);
                }
            }
            catch { }
        }
    }
}
