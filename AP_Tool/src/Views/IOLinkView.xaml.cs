/*
 * Code-behind for the IO-Link view, which passes the chosen modules to one of three view-model
 * constructors. It reacts to tree selection by setting the selected master and device on the view
 * model. It redraws a canvas diagram whenever the port list view initializes, resizes, updates its
 * source or changes selection. AdaptIOLImageSize draws a dot on each port connector of the module
 * image, lays out the port boxes around the module and routes a line from each active connector to
 * its box. Thumbs inside popups resize them, and an AvalonEdit editor gets XML folding that is
 * rebuilt whenever its document is replaced.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Data;
using AP_Tool.ObjectModels;
using AP_Tool.ViewModels;
using System.Windows.Input;
using AP_Tool.Helper;
using Zallevia.CustomControls;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit;
using System.IO;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics.Metrics;

namespace AP_Tool.Views
{
    /// <summary>
    /// Interaction logic for IOLinkView.xaml
    /// </summary>
    public partial class IOLinkView : UserControl
    {
        /// <summary>
        /// Installed on the editor's text area at initialization and replaced each time the
        /// document changes.
        /// </summary>
        FoldingManager folding_manager;
        /// <summary>
        /// A single strategy instance is reused for every folding update.
        /// </summary>
        XmlFoldingStrategy foldingStrategy = new XmlFoldingStrategy();
        /// <summary>
        /// The module area in the middle of the diagram is this fraction of the list view's height,
        /// so a height of 300 gives 100 pixels.
        /// </summary>
        const double max_width_relation_main_module = 1.0 / 3.0;
        /// <summary>
        /// Also serves as the threshold that decides between width-based and height-based sizing of
        /// the port boxes.
        /// </summary>
        const double relation_iol_device = 2.0 / 3.0;           //Seitenverhältnis der IOL-Kästen (Breite/Höhe)
        public IOLinkView()
        {
            InitializeComponent();
            DataContext = new IOLinkViewModel();
        }

        public IOLinkView(APModule ap_module)
        {
            InitializeComponent();
            DataContext = new IOLinkViewModel(ap_module);
        }
        public IOLinkView(List<APModule> ap_modules, APModule ap_module)
        {
            InitializeComponent();
            DataContext = new IOLinkViewModel(ap_modules, ap_module);
        }


        /// <summary>
        /// Only exact IOLDevice or APModule types are matched, because GetType() is compared. Any
        /// exception, such as a null APModuleRef reaching Equals, is swallowed and the selection is
        /// ignored.
        /// </summary>
        private void IOLinkTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            { 
                IOLinkViewModel viewModel = (sender as FrameworkElement).DataContext as IOLinkViewModel;
                if (e.NewValue != null && e.NewValue.GetType() == typeof(IOLDevice))
                {
                    IOLDevice selectedNode = e.NewValue as IOLDevice;
                    if (!(selectedNode.APModuleRef).Equals(viewModel.SelectedIOLMaster))
                    {
                        viewModel.SelectedIOLMaster = selectedNode.APModuleRef;
                        // The redraw waits 20 ms on a pool thread. It then runs AdaptIOLImageSize
                        // through the list's dispatcher, because WPF elements may only be touched
                        // on their own thread.
                        Task.Run(() =>
                        {
                            Thread.Sleep(20);
                            if(lvIOLItems!=null)
                                this.lvIOLItems.Dispatcher.Invoke(() => { AdaptIOLImageSize(this.lvIOLItems); });
                        });
                    }
                    viewModel.SelectedIOLMaster.SelectedIOLDevice = selectedNode;
                    // The device panel and the commands read the view model's device.
                    viewModel.SelectedIOLDevice = selectedNode;
                }
                else if (e.NewValue != null && e.NewValue.GetType() == typeof(APModule))
                {
                    // Selecting a module clears both device selections. It always schedules a
                    // redraw, whereas a device selection schedules one only when the master
                    // changes.
                    APModule selectedNode = e.NewValue as APModule;
                    viewModel.SelectedIOLMaster = selectedNode;
                    viewModel.SelectedIOLMaster.SelectedIOLDevice = null;
                    viewModel.SelectedIOLDevice = null;
                    Task.Run(() =>
                    {
                        Thread.Sleep(20);
                        if (lvIOLItems != null)
                            this.lvIOLItems.Dispatcher.Invoke(() => { AdaptIOLImageSize(lvIOLItems); });
                    });
                }
            }
            catch { }
        }

        /// <summary>
        /// Any positive width, including a star or Auto width, counts as open, so the first click
        /// collapses the column. Reopening always sets a fixed 160 pixels.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (mainGrid.ColumnDefinitions[0].Width.Value > 0)
            {
                mainGrid.ColumnDefinitions[0].Width = new GridLength(0);
            }
            else
            {
                mainGrid.ColumnDefinitions[0].Width = new GridLength(160);
            }
        }

        /// <summary>
        /// This handler, and the Initialized, SourceUpdated and SelectionChanged handlers, each
        /// trigger a full redraw of the canvas.
        /// </summary>
        private void lvIOLItems_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (lvIOLItems != null)
                AdaptIOLImageSize(lvIOLItems);
        }

        private void lvIOLItems_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (lvIOLItems != null)
                AdaptIOLImageSize(lvIOLItems);
        }

        /// <summary>
        /// Only writes a dot to the console; no state is changed.
        /// </summary>
        private void ItemsControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Console.Write(".");
        }

        private void lvIOLItems_Initialized(object sender, EventArgs e)
        {
            if (lvIOLItems != null)
                AdaptIOLImageSize(lvIOLItems);
        }

        /// <summary>
        /// Builds one straight segment. AdaptIOLImageSize chains several of them to route each
        /// connector line.
        /// </summary>
        private System.Windows.Shapes.Path CreateLine(Point start, Point end, SolidColorBrush brush, double thickness)
        {
            var line = new System.Windows.Shapes.Path();
            LineGeometry lineGeometry = new LineGeometry(start, end);
            line.Stroke = brush;
            line.StrokeThickness = thickness;
            line.Data = lineGeometry;
            return line;
        }

        private void AdaptIOLImageSize(ListView view)
        {
            // The argument is replaced, so every caller redraws lvIOLItems regardless of what it
            // passes.
            view = lvIOLItems;
            IOLinkViewModel viewModel = (view as FrameworkElement).DataContext as IOLinkViewModel;
            bool default_iol_display = false;
            double width_main_module = (view as FrameworkElement).ActualHeight * max_width_relation_main_module;
            double iol_size = 0;
            Dictionary<int, Point> startpoints = new Dictionary<int, Point>();
            // The module picture is sized to 80 percent of the list height before connector points
            // are computed from its size.
            if (module_image != null)
                module_image.Height = (view as FrameworkElement).ActualHeight * 0.8;
            // APA modules use a shorter lead-out, dividing the image width by 1.7 instead of 1.5
            // in the second phase.
            bool inline_iol = true;
            try
            {
                if (cvIOLItems != null)
                {
                    // The canvas is cleared before the height check. A list shorter than 50 pixels
                    // therefore returns from the whole method with an empty canvas, and no boxes
                    // are laid out.
                    if (cvIOLItems.Children != null)
                        cvIOLItems.Children.Clear();
                    if ((view as FrameworkElement).ActualHeight < 50)
                        return;
                    IOLinkViewModel iOLinkViewModel = userCtrl.DataContext as IOLinkViewModel;
                    if (iOLinkViewModel != null && iOLinkViewModel.SelectedIOLMaster != null && iOLinkViewModel.SelectedIOLMaster.IOLDeviceList != null)
                    {
                        if (APHelpers.IsIOLAPAModule(iOLinkViewModel.SelectedIOLMaster.ModuleCode))
                            inline_iol = false;
                        // The connector dot diameter is a twelfth of the canvas height, so a
                        // 240-pixel canvas gives 20-pixel dots.
                        iol_size = cvIOLItems.ActualHeight / 12;
                        for (int i = 0; i < iOLinkViewModel.SelectedIOLMaster.IOLDeviceList.Count; i++)
                        {
                            // Offsets are fractions of the image size. A port with any coordinate
                            // outside 0 to 1 gets no dot and no startpoints entry, so no line is
                            // drawn to it later. An index past the offset array throws, and the
                            // catch ends this phase with the dots drawn so far.
                            if (!(iOLinkViewModel.SelectedIOLMaster.ImageIOLPortOffset[i, 0] < 0 || iOLinkViewModel.SelectedIOLMaster.ImageIOLPortOffset[i, 0] > 1 || iOLinkViewModel.SelectedIOLMaster.ImageIOLPortOffset[i, 1] < 0 || iOLinkViewModel.SelectedIOLMaster.ImageIOLPortOffset[i, 1] > 1))
                            {
                                // Example: a desired size of 200 by 160 and an offset of (0.25,
                                // 0.5) give (50, 80) in image coordinates, which are then
                                // translated into canvas coordinates.
                                Point p = new Point((module_image.DesiredSize.Width * iOLinkViewModel.SelectedIOLMaster.ImageIOLPortOffset[i, 0]), (module_image.DesiredSize.Height * iOLinkViewModel.SelectedIOLMaster.ImageIOLPortOffset[i, 1]));
                                Point tp = module_image.TranslatePoint(p, cvIOLItems);
                                // Keyed by port index; the second phase uses this point as the
                                // line origin for the same index.
                                startpoints[i] = tp;
                                var node_ell = new Ellipse()
                                {
                                    Stroke = Brushes.Black,
                                    Fill = viewModel.SelectedIOLMaster.IOLDeviceList[i].Status == IOLPortStatus.DEACTIVATED ? Brushes.DarkGray : Brushes.SkyBlue,
                                    Height = iol_size,
                                    Width = iol_size
                                };
                                cvIOLItems.Children.Add(node_ell);
                                Canvas.SetTop(node_ell, tp.Y - iol_size / 2);
                                Canvas.SetLeft(node_ell, tp.X - iol_size / 2);
                            }
                        }
                    }
                }
            }
            catch { }
            // Example: width 800 and height 300 give a module area of 100 and a ratio of 700 /
            // 1200 ≈ 0.58. That is below 2/3, so boxes are sized from the width. Both sizing
            // branches keep boxes at a 2:3 width-to-height ratio.
            if ((((view as FrameworkElement).ActualWidth - width_main_module) / (4 * ((view as FrameworkElement).ActualHeight))) < relation_iol_device)
                default_iol_display = true;
            // The dots inside the port boxes use a fixed 20-pixel size, independent of the
            // connector dots.
            iol_size = 20;
            for (int i = 0; i < view.Items.Count; i++)
            {
                double posi_top = 0;
                double posi_left = 0;
                // The width left after the module area is split into four equal columns. The
                // module occupies the centre, with two columns on each side.
                double width_per_listview = ((view as FrameworkElement).ActualWidth - width_main_module) / 4;
                // Items whose container has not been generated are skipped; they get no position,
                // dot or line.
                var node_start = view.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (node_start != null)
                {
                    // Continuing the 800 by 300 example, each column is 175 wide, giving a box
                    // height of 175 / (2/3) / 1.8 ≈ 145.8 and a width of 175 / 1.8 ≈ 97.2.
                    node_start.Height = default_iol_display ? (width_per_listview / relation_iol_device / 1.8) : (view.ActualHeight / 1.8);
                    node_start.Width = default_iol_display ? (width_per_listview / 1.8) : (view.ActualHeight / 2.7);
                    // Port 0 sits top in the first column, port 2 bottom in the second, port 1 top
                    // in the first column right of the module, and port 3 bottom in the last. Each
                    // box is centred in its column with a margin of a tenth of its height. Indexes
                    // above 3 keep position (0, 0).
                    switch (i)
                    {
                        case 0:
                            posi_top = node_start.Height / 10;
                            posi_left = (width_per_listview - node_start.Width) / 2;
                            break;
                        case 1:
                            posi_top = node_start.Height / 10;
                            posi_left = view.ActualWidth / 2 + width_main_module / 2 + (width_per_listview - node_start.Width) / 2;
                            break;
                        case 2:
                            posi_top = view.ActualHeight - node_start.Height - (node_start.Height / 10);
                            posi_left = (width_per_listview - node_start.Width) / 2 + width_per_listview;
                            break;
                        case 3:
                            posi_top = view.ActualHeight - node_start.Height - (node_start.Height / 10);
                            posi_left = view.ActualWidth / 2 + width_main_module / 2 + (width_per_listview - node_start.Width) / 2 + width_per_listview;
                            break;
                    }
                    Canvas.SetTop(node_start, posi_top);
                    Canvas.SetLeft(node_start, posi_left);
                    Point startpoint = new Point(posi_left, posi_top);
                    // The status dot is placed 8 pixels right of and 5 pixels below the box's
                    // top-left corner.
                    var node_ell = new Ellipse()
                    {
                        Stroke = Brushes.Black,
                        Fill = viewModel.SelectedIOLMaster.IOLDeviceList[i].Status == IOLPortStatus.DEACTIVATED ? Brushes.DarkGray : Brushes.SkyBlue,
                        Height = iol_size,
                        Width = iol_size
                    };
                    cvIOLItems.Children.Add(node_ell);
                    Canvas.SetTop(node_ell, startpoint.Y + 5);
                    Canvas.SetLeft(node_ell, startpoint.X + 8);
                    // Lines are drawn only for active ports that also received a connector dot in
                    // the first phase.
                    if (!(viewModel.SelectedIOLMaster.IOLDeviceList[i].Status == IOLPortStatus.DEACTIVATED) && startpoints.ContainsKey(i))
                    {
                        // Moves the line target 3 + 10 pixels right of the box's left edge, near
                        // the box dot.
                        startpoint.X = startpoint.X + (3 + iol_size / 2);
                        bool override_default_view = false;
                        Point endpoint = new Point(startpoints[i].X, startpoints[i].Y);
                        // If the box lies right of its connector, the line leaves the connector to
                        // the right; otherwise it leaves to the left.
                        if ((startpoint.X) > (startpoints[i].X))
                            override_default_view = true;
                        double iol_distancestart_horizontal = module_image.DesiredSize.Width / (inline_iol ? 1.5 : 1.7);
                        double defined_horizontal_posi = 0;
                        bool defined_position = false;
                        if (override_default_view)
                        {
                            if (i == 3)//rechts-hinten
                            {
                                // The vertical leg of port 3 runs through the middle of the area
                                // right of the module. With width 800 and module 100, that is 450
                                // + 175 = 625.
                                defined_horizontal_posi = (view as FrameworkElement).ActualWidth / 2 + width_main_module / 2 + ((view as FrameworkElement).ActualWidth / 2 - width_main_module / 2) / 2;
                                defined_position = true;
                            }
                            if (i == 1)//rechts-vorne
                            {
                                // The vertical leg of port 1 runs one dot size left of the line
                                // target.
                                defined_horizontal_posi = (startpoint.X - iol_size);
                                defined_position = true;
                            }
                            cvIOLItems.Children.Add(CreateLine(endpoint, new Point(defined_position ? defined_horizontal_posi : (endpoint.X + iol_distancestart_horizontal), endpoint.Y), System.Windows.Media.Brushes.SkyBlue, 2));
                            if (defined_position)
                                endpoint.X = defined_horizontal_posi;
                            else
                                endpoint.X = endpoint.X + iol_distancestart_horizontal;
                        }
                        else
                        {
                            if (i == 2)//links-hinten
                            {
                                // The vertical leg of port 2 runs at the shifted target plus the
                                // box width.
                                defined_horizontal_posi = (startpoint.X + (node_start as FrameworkElement).Width);
                                defined_position = true;
                            }
                            cvIOLItems.Children.Add(CreateLine(endpoint, new Point(defined_position ? defined_horizontal_posi : (endpoint.X - iol_distancestart_horizontal), endpoint.Y), System.Windows.Media.Brushes.SkyBlue, 2));
                            if (defined_position)
                                endpoint.X = defined_horizontal_posi;
                            else
                                endpoint.X = endpoint.X - iol_distancestart_horizontal;
                        }
                        // The remaining three segments rise or drop to a twentieth of the box
                        // height above the box, run across to the target's x, and then drop to the
                        // centre height of the box dot.
                        cvIOLItems.Children.Add(CreateLine(endpoint, new Point(endpoint.X, startpoint.Y - ((node_start as FrameworkElement).Height / 20)), System.Windows.Media.Brushes.SkyBlue, 2));
                        endpoint.Y = (startpoint.Y - ((node_start as FrameworkElement).Height / 20));
                        cvIOLItems.Children.Add(CreateLine(endpoint, new Point(startpoint.X, endpoint.Y), System.Windows.Media.Brushes.SkyBlue, 2));
                        endpoint.X = startpoint.X;
                        cvIOLItems.Children.Add(CreateLine(endpoint, new Point(startpoint.X, startpoint.Y + 5 + iol_size / 2), System.Windows.Media.Brushes.SkyBlue, 2));
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the logical parents to the first enclosing Popup and resets it to a fixed size
        /// chosen by the popup's name. Unlisted names get 600 by 700.
        /// </summary>
        private void Thumb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Popup popup = null;
            Thumb thumb = sender as Thumb;
            if (thumb is null) return;

            for (DependencyObject d = thumb.Parent; d != null; d = (d as FrameworkElement).Parent)
            {
                popup = d as Popup;
                if (popup != null) break;
            }

            if (popup is null) return;

            switch (popup.Name)
            {
                case "ConfigurationAPImport":
                    popup.Width = 540;
                    popup.Height = 650;
                    break;
                case "ConfigurationAPErrors":
                    popup.Width = 540;
                    popup.Height = 600;
                    break;
                case "InfoBox_Logging":
                    popup.Width = 500;
                    popup.Height = 250;
                    break;
                case "InfoBox_HealthAnalysis":
                    popup.Width = 750;
                    popup.Height = 350;
                    break;
                default:
                    popup.Width = 600;
                    popup.Height = 700;
                    break;
            }
        }

        /// <summary>
        /// The hand cursor is shown only while dragging; onDragCompleted sets it back to null, so
        /// the inherited cursor applies again.
        /// </summary>
        private void onDragStarted(object sender, DragStartedEventArgs e)
        {
            ((Thumb)sender).Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Grows or shrinks the popup by the drag distance. If either new size would be negative,
        /// both stay unchanged. An unset (NaN) size makes the sums NaN and fails the test, so
        /// dragging has no effect until a double-click sets fixed sizes.
        /// </summary>
        private void onDragDelta(object sender, DragDeltaEventArgs e)
        {
            Popup popup = null;
            Thumb thumb = sender as Thumb;
            if (thumb is null) return;

            for (DependencyObject d = thumb.Parent; d != null; d = (d as FrameworkElement).Parent)
            {
                popup = d as Popup;
                if (popup != null) break;
            }

            if (popup is null) return;

            double newHeight = popup.Height + e.VerticalChange;
            double newWidth = popup.Width + e.HorizontalChange;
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

        private void lvIOLItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvIOLItems != null)
                AdaptIOLImageSize(lvIOLItems);
        }

        /// <summary>
        /// Any previous manager is uninstalled before a new one is installed on the same text area.
        /// The XML strategy then recomputes the fold regions for the new document.
        /// </summary>
        private void IODDViewEditor_DocumentChanged(object sender, EventArgs e)
        {
            try
            {
                TextEditor? textEditor = sender as TextEditor;
                if (textEditor != null && textEditor.Document != null)
                {
                    if (folding_manager is null)
                    {
                        folding_manager = FoldingManager.Install(textEditor.TextArea);
                    }
                    else
                    {
                        FoldingManager.Uninstall(folding_manager);
                        folding_manager = FoldingManager.Install(textEditor.TextArea);
                    }
                    foldingStrategy.UpdateFoldings(folding_manager, textEditor.Document);
                }
            }
            catch { }
        }

        /// <summary>
        /// Installs the first manager only if a document already exists; otherwise the null branch
        /// of IODDViewEditor_DocumentChanged installs it later.
        /// </summary>
        private void IODDViewEditor_Initialized(object sender, EventArgs e)
        {
            try
            {
                TextEditor? textEditor = sender as TextEditor;
                if (textEditor != null && textEditor.Document != null)
                {
                    folding_manager = FoldingManager.Install(textEditor.TextArea);
                }
            }
            catch { }
        }
    }
}
