/*
 * Code-behind for a WPF user control that shows a network of modules in a ListView, overlays port
 * markers and connection lines on testGrid, and runs an add-module popup whose catalogue is
 * filtered by port compatibility. Selection, scroll, resize and checkbox handlers share one redraw
 * sequence: remove every Line and Path from testGrid, call CalculatePorts, then CalculateNeighbors
 * with the same marked_areas list, and add the results. CalculatePorts records each marker's box
 * in marked_areas, and CreateLine routes segments around those boxes, so ports must be computed
 * first. Other handlers size DataGrid columns, switch tabs, handle zoom and clipboard keys, and
 * import configurator codes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.ViewModels;
using Path = System.Windows.Shapes.Path;

namespace AP_Tool.Views
{
    /// <summary>
    /// Interaction logic for APNetworkView.xaml
    /// </summary>
    public partial class APNetworkView : UserControl
    {
        /// <summary>
        /// Holds the direction, fieldbus type and connector type that the current port predicate
        /// last filtered for. The selection handlers compare it with the selected module's port to
        /// decide whether a new predicate is needed, and the predicates themselves overwrite it
        /// each time the view evaluates them, so its contents change as a side effect of filtering.
        /// </summary>
        private ModuleFilter actualModuleAddFilter = new ModuleFilter();
        /// <summary>
        /// Combines the port predicate and the text predicate. Its Filter delegate is what gets
        /// assigned to the catalogue's ListCollectionView, so adding or removing a predicate only
        /// takes effect once that assignment is repeated.
        /// </summary>
        private GroupFilter groupModuleAddFilter = new GroupFilter();
        /// <summary>
        /// Copied once from a new CiCommands instance; the constructor wraps it in a view grouped
        /// by each command's Type.
        /// </summary>
        private ObservableCollection<CiCommand> ciCommands = new ObservableCollection<CiCommand>(new CiCommands().ciCommands);
        /// <summary>
        /// Set after the embedded JSON resources have been scanned for ident codes, so later
        /// configurator imports reuse the IdentCode values already written onto the catalogue
        /// entries instead of reading the resources again.
        /// </summary>
        private bool ident_codes_loaded = false;
        /// <summary>
        /// The last port-compatibility predicate handed to groupModuleAddFilter. RemoveFilter is
        /// called with this same reference, so it has to stay the instance that was added;
        /// replacing it without adding the new one leaves the old predicate unreachable through
        /// this field.
        /// </summary>
        private Predicate<object> filter_port;
        /// <summary>
        /// Predicate built from the catalogue search box; it reads the box text each time it is
        /// evaluated rather than capturing it once.
        /// </summary>
        private Predicate<object> filter_text;
        /// <summary>
        /// Module catalogue shown in the add popup, null until MenuItem_ConfiguratorCode or
        /// MenuItem_Add first builds it. Neither rebuilds a non-null catalogue, so whichever runs
        /// first decides what is passed to the APModuleIds constructor.
        /// </summary>
        private ObservableCollection<APModuleId> aPModuleIds;

        public APNetworkView()
        {
            // Named elements such as ENGP_Address, animation and ciCmdComboBox exist only after
            // InitializeComponent, so it has to run before anything below touches them.
            this.InitializeComponent();
            // Starting at "0" gives the address up and down buttons a number to parse.
            this.ENGP_Address.Text = "0";
            this.LoadSourceImages();
            // Grouping the view by the Type property lets the combo box show the commands under
            // group headers without changing the underlying collection.
            ICollectionView view = new ListCollectionView(ciCommands);
            view.GroupDescriptions.Add(new PropertyGroupDescription("Type"));
            ciCmdComboBox.ItemsSource = view;
        }

        /// <summary>
        /// Loads the two animation frames from pack resources of the application assembly and calls
        /// Initiate only after both images are assigned.
        /// </summary>
        private void LoadSourceImages()
        {
            // initialize images for the animation
            this.animation.Image1 = new BitmapImage(new Uri("pack://application:,,,/Animation/analyze.png"));
            this.animation.Image2 = new BitmapImage(new Uri("pack://application:,,,/Animation/analyze2.png"));
            this.animation.Initiate();
        }

        /// <summary>
        /// Each of the six up and down handlers parses its TextBox, adds or subtracts one and
        /// writes the result back. Text that is empty, not a whole number or outside the Int32
        /// range throws, and the empty catch leaves the text unchanged, so "abc" stays "abc" and
        /// "7" becomes "8".
        /// </summary>
        private void cmdUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ENGP_Address.Text = (Convert.ToInt32(ENGP_Address.Text) + 1).ToString();
            }
            catch { }
        }

        private void cmdDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ENGP_Address.Text = (Convert.ToInt32(ENGP_Address.Text) - 1).ToString();
            }
            catch { }
        }

        /// <summary>
        /// Steps ENGP_ParameterID the same way as the address; the three pairs of handlers differ
        /// only in the box they touch.
        /// </summary>
        private void cmdUp_Click1(object sender, RoutedEventArgs e)
        {
            try
            {
                ENGP_ParameterID.Text = (Convert.ToInt32(ENGP_ParameterID.Text) + 1).ToString();
            }
            catch { }
        }

        private void cmdDown_Click1(object sender, RoutedEventArgs e)
        {
            try
            {
                ENGP_ParameterID.Text = (Convert.ToInt32(ENGP_ParameterID.Text) - 1).ToString();
            }
            catch { }
        }

        private void cmdUp_Click2(object sender, RoutedEventArgs e)
        {
            try
            {
                ENGP_ParameterInst.Text = (Convert.ToInt32(ENGP_ParameterInst.Text) + 1).ToString();
            }
            catch { }
        }

        private void cmdDown_Click2(object sender, RoutedEventArgs e)
        {
            try
            {
                ENGP_ParameterInst.Text = (Convert.ToInt32(ENGP_ParameterInst.Text) - 1).ToString();
            }
            catch { }
        }

        /// <summary>
        /// Shows a hand cursor while a resize thumb is dragged; onDragCompleted puts the cursor
        /// back by clearing it.
        /// </summary>
        private void onDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // change cursor when drag action starts
            var thumb = (sender as System.Windows.Controls.Primitives.Thumb);
            thumb.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Resizes the popup that hosts the dragged thumb by the drag deltas, so the thumb acts as
        /// a size grip for whichever popup contains it.
        /// </summary>
        private void onDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            System.Windows.Controls.Primitives.Popup popup = null;
            var thumb = sender as System.Windows.Controls.Primitives.Thumb;
            if (thumb == null) return;

            DependencyObject parent;
            // Walks logical parents through FrameworkElement.Parent and stops at the first Popup;
            // the popup's content is its logical child, which is how the thumb reaches it even
            // though the popup lives in its own window.
            for (parent = thumb.Parent; parent != null; parent = (parent as FrameworkElement).Parent)
            {
                popup = parent as System.Windows.Controls.Primitives.Popup;
                if (popup != null) break;
            }

            if (popup == null) return;

            // The deltas are measured from where the drag was at the previous event, so adding
            // them to the current size grows or shrinks the popup step by step.
            var height = (popup.Height + e.VerticalChange);
            var width = (popup.Width + e.HorizontalChange);

            // Both sizes are applied together or not at all: width 100 with a horizontal change of
            // -150 gives -50, so neither dimension changes. A popup without explicit Width or
            // Height holds NaN there, NaN fails both comparisons, and dragging has no effect.
            if (width >= 0 && height >= 0)
            {
                popup.Width = width;
                popup.Height = height;
            }
        }

        private void onDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            var thumb = (sender as System.Windows.Controls.Primitives.Thumb);
            // Clearing Cursor lets the thumb take the cursor from its parents again.
            thumb.Cursor = null;
        }

        /// <summary>
        /// Adapts the buttons, the ellipse and the wrap panel of a module tile grid to the grid's
        /// current size, switching between a compact layout for short tiles and fixed-width icons
        /// for tall ones.
        /// </summary>
        private void Image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The direct cast throws for a sender that is not a Grid; the null check covers only a
            // null sender.
            Grid grid = (Grid)sender;

            if (grid == null) return;

            foreach (Button button in grid.Children.OfType<Button>())
            {
                // Below 300 units of height the buttons take a share of the width instead of a
                // fixed 32: a grid 210 wide gives 210 / 2.1 = 100 per button, so two fit side by
                // side with a little space left over.
                if (grid.ActualHeight < 300)
                {
                    button.Width = grid.ActualWidth / 2.1;
                    button.HorizontalAlignment = HorizontalAlignment.Center;
                }
                else
                {
                    button.Width = 32;
                    button.HorizontalAlignment = HorizontalAlignment.Center;
                }
            }

            var ellipse = grid.Children.OfType<Ellipse>().FirstOrDefault();
            if (ellipse != null)
            {
                // The ellipse diameter follows the height: a 300 high grid gives 20, a 150 high
                // grid gives 10.
                ellipse.Width = ellipse.Height = grid.ActualHeight / 15;
            }

            var wrap_panels = grid.Children.OfType<WrapPanel>();

            if (wrap_panels != null)
            {
                var wrap = wrap_panels.FirstOrDefault();
                if (wrap != null)
                {
                    // Under 200 units of height the wrap panel spans two rows to gain vertical
                    // space; otherwise it is held to one row.
                    if (grid.ActualHeight < 200) Grid.SetRowSpan(wrap, 2);
                    else Grid.SetRowSpan(wrap, 1);

                    foreach (Button button in wrap.Children.OfType<Button>())
                    {
                        if (grid.ActualHeight < 300)
                        {
                            button.Width = grid.ActualWidth / 2.1;
                            // Inside the wrap panel narrow buttons align left, unlike the direct
                            // child buttons which stay centred in both layouts.
                            button.HorizontalAlignment = HorizontalAlignment.Left;
                        }
                        else
                        {
                            button.Width = 32;
                            button.HorizontalAlignment = HorizontalAlignment.Center;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Navigates the browser to the URI kept in its Tag whenever the browser tab is the
        /// selected one. SelectionChanged is a routed event, so selection changes in nested
        /// selectors also bubble here and repeat the navigation while that tab is selected; a
        /// missing Tag or an invalid URI throws and is ignored.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.browserTab != null && this.browserTab.IsSelected)
                {
                    browser.Navigate(new Uri(browser.Tag.ToString()));
                }
            }
            catch { }
        }

        /// <summary>
        /// With Control held the wheel zooms by changing SubSystemHeight on the view model; without
        /// it the wheel scrolls the module list horizontally.
        /// </summary>
        private void listView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var parentElement = sender as FrameworkElement;
            ScrollViewer scroll_viewer = Help.GetChildOfType<ScrollViewer>(listView);
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (scroll_viewer != null)
                {
                    // Scroll bars are disabled during Control zoom so the inner ScrollViewer does
                    // not scroll at the same time; listView_KeyUp turns them back to Auto when the
                    // left Control key is released.
                    scroll_viewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    scroll_viewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                }
                var apnview = parentElement.DataContext as APNetworkViewModel;
                if (apnview != null)
                {
                    // The compound assignment stores the new SubSystemHeight first and Math.Max
                    // then clamps it: one wheel notch of 120 adds 12, and 305 minus 12 gives 293,
                    // which is then stored as 300.
                    apnview.SubSystemHeight = Math.Max(300, apnview.SubSystemHeight += (e.Delta / 10));
                }
            }
            else
            {
                if (scroll_viewer != null)
                {
                    // A downward notch has Delta -120, so the offset grows by 120 and the view
                    // moves right; upward notches move it left.
                    scroll_viewer.ScrollToHorizontalOffset(scroll_viewer.HorizontalOffset - e.Delta);
                }
            }
        }

        /// <summary>
        /// Fits the TextBox and its parent Grid to the number of lines: three lines at FontSize 12
        /// give 3 * 18 = 54, and a single line stays at the 30 minimum.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox textbox = sender as TextBox;
                if (textbox != null)
                {
                    Grid grid = textbox.Parent as Grid;
                    if (grid != null)
                    {
                        // Lines are counted by splitting on newline characters, so a trailing
                        // newline adds a row; a TextBox whose parent is not a Grid is not resized
                        // at all.
                        grid.Height = textbox.Height = Math.Max(30, textbox.Text.Split('\n').Length * (textbox.FontSize + 6));
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Turns a string into a filled Path whose glyph outlines sit next to a port marker, scaled
        /// from the module image: CalculatePorts passes the image width as x_ref_size and its
        /// height as y_ref_size. Rotated text is used for edge ports and is turned 90 degrees about
        /// its shifted start point.
        /// </summary>
        Path CreateText(string text, Point start, SolidColorBrush brush, double x_ref_size, double y_ref_size, bool x_rotate, bool left, double stroke_thickness = 1)
        {
            if (!x_rotate)
            {
                // Unrotated text is lifted by a fraction of the height: an image 280 high moves it
                // up by 10.
                start.Y = start.Y - (y_ref_size / 28);
            }
            else
            {
                if (!left)
                {
                    // Rotated text that is not on a left-edge port moves right by width / 100,
                    // plus 500 / height for images under 400 high: width 300 and height 200 give 3
                    // + 2.5 = 5.5.
                    start.X = start.X + ((x_ref_size / 100) + (y_ref_size < 400 ? (500 / y_ref_size) : 0));
                }
                else
                {
                    // Left-edge text moves right by height / 15 minus the same small-image term:
                    // height 200 gives 13.33 - 2.5 = 10.83.
                    start.X = start.X + ((y_ref_size / 15) - (y_ref_size < 400 ? (500 / y_ref_size) : 0));
                }
            }

            // The font size is the height divided by 20 and rounded, so 200 gives 10. PixelsPerDip
            // is taken from this control so the glyph geometry matches its display scaling, and
            // BuildGeometry places the text at the adjusted start point.
            Geometry geometry = new FormattedText(
                text,
                System.Threading.Thread.CurrentThread.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface("Segoe UI"),
                Math.Round(y_ref_size / 20), brush, VisualTreeHelper.GetDpi(this).PixelsPerDip)
            {
                TextAlignment = TextAlignment.Center
            }.BuildGeometry(start);

            if (x_rotate)
            {
                // The transform goes on the geometry rather than the Path, so the rotation centre
                // is the same point the text was built from.
                geometry.Transform = new RotateTransform(90.0, start.X, start.Y);
            }

            // Filling and stroking with the same brush makes stroke_thickness act as extra weight
            // on the glyphs; the module index label passes 2 for images taller than 250.
            return new Path() { Stroke = brush, Fill = brush, StrokeThickness = stroke_thickness, Data = geometry };
        }

        /// <summary>
        /// Builds a port circle whose radius is the image height divided by 27, 10 for a 270 high
        /// image, and reports a square around it that the line router must avoid.
        /// </summary>
        Path CreateCircle(Point middle, SolidColorBrush brush, double size, out Tuple<Point, Point> marked_area, bool has_neighbor = true)
        {
            size = size / 27;

            var brush_default = new SolidColorBrush(Color.FromArgb(255, 160, 160, 160));

            EllipseGeometry circle = new EllipseGeometry();

            circle.Center = middle;
            circle.RadiusX = size;
            circle.RadiusY = size;

            // The marked square reaches 1.5 radii from the centre on each side, so a radius of 10
            // reserves a 30 by 30 box that connection lines detour around.
            marked_area = new Tuple<Point, Point>(new Point(middle.X - (size + (size / 2)), middle.Y - (size + (size / 2))), new Point(middle.X + (size + (size / 2)), middle.Y + (size + (size / 2))));

            // Ports without a neighbor are filled grey instead of with the health brush passed in.
            return new Path() { Fill = has_neighbor ? brush : brush_default, Stroke = Brushes.DarkSlateGray, StrokeThickness = 2, Data = circle };
        }

        /// <summary>
        /// Builds the rectangle marker for a port on the left or right image edge, height / 18 tall
        /// and height / 26 wide, about 14.4 by 10 for a 260 high image.
        /// </summary>
        Path CreateRectangle(Point middle, SolidColorBrush brush, double x_ref_size, double y_ref_size, out Tuple<Point, Point> marked_area, bool x_right, bool has_neighbor = true)
        {
            var brush_default = new SolidColorBrush(Color.FromArgb(255, 160, 160, 160));

            var height = (y_ref_size / 18);
            var width = (y_ref_size / 26);

            RectangleGeometry rectangle = new RectangleGeometry();
            if (x_right)
            {
                // For a right-edge port the rectangle lies left of the port point, overhanging it
                // by 3, so it sits on the image; its marked area adds 10 around it on every side.
                rectangle.Rect = new Rect(middle.X - width + 3, middle.Y - (height / 2), width, height);
                marked_area = new Tuple<Point, Point>(new Point(middle.X + 3 - width - 10, middle.Y - (height / 2) - 10), new Point(middle.X + 3 + 10, middle.Y - (height / 2) + height + 10));
            }
            else
            {
                // For a left-edge port the rectangle starts 3 left of the point and extends right
                // into the image; its marked area has 10 of margin on the outer side, top and
                // bottom, and 5 beyond the inner edge.
                rectangle.Rect = new Rect(middle.X - 3, middle.Y - (height / 2), width, height);
                marked_area = new Tuple<Point, Point>(new Point(middle.X - 3 - 10, middle.Y - (height / 2) - 10), new Point(middle.X - 3 + width + 5, middle.Y - (height / 2) + height + 10));
            }

            return new Path() { Fill = has_neighbor ? brush : brush_default, Stroke = Brushes.DarkSlateGray, StrokeThickness = 2, Data = rectangle };
        }

        /// <summary>
        /// Reports whether actual_pos lies outside every marked area, returning true for a null
        /// list. Containment is strict, so a point on an area's border counts as free. On a hit it
        /// returns false with the area's width and height plus 10 as offsets, then probes the point
        /// shifted by those offsets along the travel axis; if that point is blocked too, the offset
        /// along the axis grows by the second result and the other offset keeps the larger of the
        /// two.
        /// </summary>
        bool CheckMarkedAreas(ref Point actual_pos, ref List<Tuple<Point, Point>> marked_areas, out double x_offset, out double y_offset, bool xHorizontal)
        {
            x_offset = 0;
            y_offset = 0;

            if (marked_areas == null) return true;

            foreach (var area in marked_areas)
            {
                // check if actual position is inside one of the marked areas
                if (actual_pos.X > area.Item1.X && actual_pos.X < area.Item2.X &&
                    actual_pos.Y > area.Item1.Y && actual_pos.Y < area.Item2.Y)
                {
                    // calculate necessary offset
                    x_offset = (area.Item2.X - area.Item1.X) + 10;
                    y_offset = (area.Item2.Y - area.Item1.Y) + 10;

                    double x_offset2 = 0;
                    double y_offset2 = 0;
                    // The probe always moves towards larger X or Y, even for a reversed line.
                    // Example: area (0,0)-(20,30), point (5,5), horizontal: offsets 30 and 40,
                    // probe (35,5); if that lies in (30,0)-(50,10) the result is x 30 + 30 = 60
                    // and y max(40, 20) = 40.
                    Point new_actual_pos = new Point(xHorizontal ? actual_pos.X + x_offset : actual_pos.X, xHorizontal ? actual_pos.Y : actual_pos.Y + y_offset);
                    // check that the new actual position is not inside another marked area
                    if (!CheckMarkedAreas(ref new_actual_pos, ref marked_areas, out x_offset2, out y_offset2, xHorizontal))
                    {
                        // necessary offset is calculated additive
                        if (xHorizontal)
                        {
                            x_offset = x_offset + x_offset2;
                            y_offset = Math.Max(y_offset, y_offset2);
                        }
                        else
                        {
                            y_offset = y_offset + y_offset2;
                            x_offset = Math.Max(x_offset, x_offset2);
                        }
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Takes out every marked area that strictly contains the point and returns them, so a line
        /// that starts or ends on a port marker is not treated as blocked by that same marker;
        /// callers add the returned areas back when they finish.
        /// </summary>
        List<Tuple<Point, Point>> RemoveMarkedAreas(ref Point actual_pos, ref List<Tuple<Point, Point>> marked_areas)
        {
            var removed = new List<Tuple<Point, Point>>();
            var remove_temp = new List<int>();
            if (marked_areas == null) return removed;

            for (int i = 0; i < marked_areas.Count; i++)
            {
                var area = marked_areas[i];
                // check if actual position is inside one of the marked areas
                if (actual_pos.X > area.Item1.X && actual_pos.X < area.Item2.X &&
                    actual_pos.Y > area.Item1.Y && actual_pos.Y < area.Item2.Y)
                {
                    remove_temp.Add(i);
                }
            }
            // Removing from the highest index down keeps the lower indices valid while the list
            // shrinks; the returned list is therefore in reverse order, which callers ignore since
            // they only add it back.
            for (int i = remove_temp.Count - 1; i >= 0; i--)
            {
                removed.Add(marked_areas[remove_temp[i]]);
                marked_areas.RemoveAt(remove_temp[i]);
            }
            return removed;
        }

        /// <summary>
        /// Draws an axis-aligned run from start to end in 10-unit probes and detours around the
        /// first marked area it meets. A detour keeps the run up to the blocked step, steps
        /// sideways past the area, goes forward past it and recurses for each leg, with
        /// recursive_count limiting how many detours this call and its children may take. In
        /// non-forced mode the detour also moves the caller's end sideways through the ref
        /// parameter, so later legs continue from the shifted row or column; forced mode returns to
        /// the original line instead.
        /// </summary>
        List<Path> CreateLine(Point start, ref Point end, SolidColorBrush brush, ref List<Tuple<Point, Point>> marked_areas, bool force_finish, int recursive_count)
        {
            var return_lines = new List<Path>();
            var actual_pos = new Point(start.X, start.Y);
            var xHorizontal = false;
            var xReverse = false;
            Path p = null;
            LineGeometry lg = null;
            var removed_marked_areas = new List<Tuple<Point, Point>>();

            removed_marked_areas.AddRange(RemoveMarkedAreas(ref start, ref marked_areas));
            removed_marked_areas.AddRange(RemoveMarkedAreas(ref end, ref marked_areas));

            // Points sharing X give a vertical run; any other pair is treated as horizontal, and
            // when both coordinates differ and no detour happens the final segment is drawn
            // diagonally from start to end.
            if (start.X == end.X)
            {
                xHorizontal = false;

                if (end.Y < start.Y)
                    xReverse = true;
            }
            else
            {
                xHorizontal = true;

                if (end.X < start.X)
                    xReverse = true;
            }

            actual_pos = new Point(start.X, start.Y);
            var last_actual_pos = new Point(actual_pos.X, actual_pos.Y);

            double x_offset;
            double y_offset;
            bool force_done = false;
            // The loop ends at end or after 100 probes. Only the travel coordinate changes, so
            // when the other coordinate of end differs the position never equals end and the cap
            // of 100 probes, 1000 units, is what ends the walk.
            int max_loop_try = 100;
            while ((actual_pos.X != end.X || actual_pos.Y != end.Y) && (max_loop_try > 0))
            {
                max_loop_try--;
                last_actual_pos.X = actual_pos.X;
                last_actual_pos.Y = actual_pos.Y;
                if (xHorizontal)
                {
                    // Math.Max and Math.Min clamp the last probe onto end, so a run of 25 probes
                    // at 10, 20 and then 25.
                    if (xReverse)
                        actual_pos.X = Math.Max(actual_pos.X - 10, end.X);
                    else
                        actual_pos.X = Math.Min(actual_pos.X + 10, end.X);
                }
                else
                {
                    if (xReverse)
                        actual_pos.Y = Math.Max(actual_pos.Y - 10, end.Y);
                    else
                        actual_pos.Y = Math.Min(actual_pos.Y + 10, end.Y);
                }

                // An obstacle is only taken when detour budget remains and more than 5 units have
                // been covered since start; otherwise the walk passes through it, so a leg that
                // begins right beside a marked area continues instead of detouring at once.
                if (!CheckMarkedAreas(ref actual_pos, ref marked_areas, out x_offset, out y_offset, xHorizontal))
                {
                    if (recursive_count > 0)
                    {
                        recursive_count--;
                        if (Point.Subtract(last_actual_pos, start).Length > 5)
                        {
                            p = new Path();
                            lg = new LineGeometry(start, last_actual_pos);
                            p.Stroke = brush;
                            p.StrokeThickness = 4;
                            p.Data = lg;
                            return_lines.Add(p);

                            Point inter1;
                            Point inter2;
                            Point inter_final = default(Point);
                            // Example, horizontal: start (0,0), end (100,0), area
                            // (40,-10)-(60,10). The probe at 40 lies on the border and is free, 50
                            // is inside, so the run (0,0)-(40,0) is kept; offsets are 30 and 30, x
                            // grows to 45, inter1 is (40,30), inter2 (85,30) and the caller's end
                            // becomes (100,30). Forced mode instead sets inter2 (100,30) and
                            // inter_final (100,0).
                            if (xHorizontal)
                            {
                                // Fifteen more units clear the area ahead and the sign follows the
                                // travel direction, while the sideways step goes towards larger Y
                                // for horizontal runs and larger X for vertical ones.
                                if (xReverse) x_offset = -x_offset - 15;
                                else x_offset = x_offset + 15;

                                inter1 = new Point(last_actual_pos.X, last_actual_pos.Y + y_offset);
                                if (force_finish)
                                {
                                    inter2 = new Point(end.X, last_actual_pos.Y + y_offset);

                                    inter_final = new Point(end.X, last_actual_pos.Y);
                                }
                                else
                                {
                                    inter2 = new Point(last_actual_pos.X + x_offset, last_actual_pos.Y + y_offset);
                                    // Moving the caller's end down keeps the rest of the route on
                                    // the new row.
                                    end.Y += y_offset;
                                }
                            }
                            else
                            {
                                if (xReverse) y_offset = -y_offset - 15;
                                else y_offset = y_offset + 15;

                                inter1 = new Point(last_actual_pos.X + x_offset, last_actual_pos.Y);
                                if (force_finish)
                                {
                                    inter2 = new Point(last_actual_pos.X + x_offset, end.Y);

                                    inter_final = new Point(last_actual_pos.X, end.Y);
                                }
                                else
                                {
                                    inter2 = new Point(last_actual_pos.X + x_offset, last_actual_pos.Y + y_offset);
                                    // Shifting end.X here is what CreateLines notices when it
                                    // checks whether inter2.X still equals end.X.
                                    end.X += x_offset;
                                }
                            }
                            // Each leg is routed by a recursive call with the shared marked_areas
                            // and the remaining budget, so legs can detour too; in forced mode the
                            // last leg runs back onto the original line at inter_final rather than
                            // to a shifted end.
                            return_lines.AddRange(CreateLine(last_actual_pos, ref inter1, brush, ref marked_areas, force_finish, recursive_count));
                            return_lines.AddRange(CreateLine(inter1, ref inter2, brush, ref marked_areas, force_finish, recursive_count));
                            if (force_finish)
                                return_lines.AddRange(CreateLine(inter2, ref inter_final, brush, ref marked_areas, force_finish, recursive_count));
                            else
                                return_lines.AddRange(CreateLine(inter2, ref end, brush, ref marked_areas, force_finish, recursive_count));
                            // force_done suppresses the direct start-to-end segment below, which
                            // the detour legs replace.
                            force_done = true;
                            break;
                        }
                    }
                }
            }

            if (!force_done)
            {
                p = new Path();
                lg = new LineGeometry(start, end);
                p.Stroke = brush;
                p.StrokeThickness = 4;
                p.Data = lg;
                return_lines.Add(p);
            }

            // Putting back the areas removed on entry leaves marked_areas holding the same set of
            // areas as the caller passed in.
            marked_areas.AddRange(removed_marked_areas);

            return return_lines;
        }

        /// <summary>
        /// Routes a connection between two port points as a chain of CreateLine legs chosen by the
        /// side codes of both ports, as produced by GetPortPostion. The first leg leaves start
        /// vertically by offset, down for codes 0 and 3 and up for codes 1 and 2. Every leg shares
        /// marked_areas, and any exception makes the method return null instead of a partial list.
        /// </summary>
        List<Path> CreateLines(Point start, Point end, double offset, bool offset_direction, SolidColorBrush brush, ref List<Tuple<Point, Point>> marked_areas, int start_port_position, int end_port_position)
        {
            try
            {
                List<Tuple<Point, Point>> removed_marked_areas = new List<Tuple<Point, Point>>();

                removed_marked_areas.AddRange(RemoveMarkedAreas(ref start, ref marked_areas));
                removed_marked_areas.AddRange(RemoveMarkedAreas(ref end, ref marked_areas));

                List<Path> return_lines = new List<Path>();

                Point inter1 = default(Point);
                Point inter2 = default(Point);
                Point inter3 = default(Point);

                switch (start_port_position)
                {
                    case 0:
                        inter1 = new Point(start.X, start.Y + offset);
                        return_lines.AddRange(CreateLine(start, ref inter1, brush, ref marked_areas, false, 5));
                        break;
                    case 1:
                        inter1 = new Point(start.X, start.Y - offset);
                        return_lines.AddRange(CreateLine(start, ref inter1, brush, ref marked_areas, false, 5));
                        break;
                    case 2:
                        inter1 = new Point(start.X, start.Y - offset);
                        return_lines.AddRange(CreateLine(start, ref inter1, brush, ref marked_areas, false, 5));
                        break;
                    case 3:
                        inter1 = new Point(start.X, start.Y + offset);
                        return_lines.AddRange(CreateLine(start, ref inter1, brush, ref marked_areas, false, 5));
                        break;
                    default:
                        break;
                }

                double middle_offset = 0;
                switch (end_port_position)
                {
                    case 0:
                    case 1:
                        // End codes 0 and 1 go straight across at the first leg's height to end.X
                        // and then finish on end with a forced leg.
                        inter2 = new Point(end.X, inter1.Y);
                        return_lines.AddRange(CreateLine(inter1, ref inter2, brush, ref marked_areas, false, 5));

                        // A detour on the previous leg can move inter2 off end.X through the ref
                        // parameter; each pass adds a forced horizontal leg back to end.X, and
                        // forced legs never move their end, so the loop runs at most once.
                        while (inter2.X != end.X)
                        {
                            inter3 = new Point(inter2.X, inter2.Y);
                            inter2 = new Point(end.X, inter2.Y);
                            return_lines.AddRange(CreateLine(inter3, ref inter2, brush, ref marked_areas, true, 5));
                        }
                        return_lines.AddRange(CreateLine(inter2, ref end, brush, ref marked_areas, true, 5));
                        break;
                    case 2:
                        if (end.X > inter1.X)
                        {
                            // End codes 2 and 3 first run to the midpoint between inter1.X and
                            // end.X; both branches compute the same midpoint, so 100 and 300 give
                            // 200 either way.
                            middle_offset = end.X - ((end.X - inter1.X) / 2);
                        }
                        else
                        {
                            middle_offset = end.X + ((inter1.X - end.X) / 2);
                        }
                        inter2 = new Point(middle_offset, inter1.Y);
                        return_lines.AddRange(CreateLine(inter1, ref inter2, brush, ref marked_areas, false, 5));

                        // The vertical leg then stops offset above end, so the last approach
                        // reaches the port from above.
                        inter1 = new Point(inter2.X, end.Y - offset);
                        return_lines.AddRange(CreateLine(inter2, ref inter1, brush, ref marked_areas, false, 5));

                        inter2 = new Point(end.X, inter1.Y);
                        return_lines.AddRange(CreateLine(inter1, ref inter2, brush, ref marked_areas, false, 5));

                        while (inter2.X != end.X)
                        {
                            inter3 = new Point(inter2.X, inter2.Y);
                            inter2 = new Point(end.X, inter2.Y);
                            return_lines.AddRange(CreateLine(inter3, ref inter2, brush, ref marked_areas, true, 5));
                        }
                        return_lines.AddRange(CreateLine(inter2, ref end, brush, ref marked_areas, true, 5));
                        break;
                    case 3:
                        if (end.X > inter1.X)
                        {
                            middle_offset = end.X - ((end.X - inter1.X) / 2);
                        }
                        else
                        {
                            middle_offset = end.X + ((inter1.X - end.X) / 2);
                        }
                        inter2 = new Point(middle_offset, inter1.Y);
                        return_lines.AddRange(CreateLine(inter1, ref inter2, brush, ref marked_areas, false, 5));

                        // Code 3 mirrors code 2 and approaches the end port from below.
                        inter1 = new Point(inter2.X, end.Y + offset);
                        return_lines.AddRange(CreateLine(inter2, ref inter1, brush, ref marked_areas, false, 5));

                        inter2 = new Point(end.X, inter1.Y);
                        return_lines.AddRange(CreateLine(inter1, ref inter2, brush, ref marked_areas, false, 5));

                        while (inter2.X != end.X)
                        {
                            inter3 = new Point(inter2.X, inter2.Y);
                            inter2 = new Point(end.X, inter2.Y);
                            return_lines.AddRange(CreateLine(inter3, ref inter2, brush, ref marked_areas, true, 5));
                        }
                        return_lines.AddRange(CreateLine(inter2, ref end, brush, ref marked_areas, true, 5));
                        break;
                    default:
                        break;
                }
                // The start and end markers removed above are put back so later connections in the
                // same redraw still avoid them.
                marked_areas.AddRange(removed_marked_areas);

                return return_lines;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first element whose Name matches, testing
        /// parent itself before its children in child order. It returns null for a null parent, for
        /// no match and for any exception; a ListViewItem container that has not been generated is
        /// null, so such modules yield no image.
        /// </summary>
        private DependencyObject FindDescendant(DependencyObject parent, string name)
        {
            try
            {
                if (parent == null)
                    return null;

                var element = parent as FrameworkElement;
                if (element != null && element.Name == name)
                    return parent;

                //recursively check the visual tree of children elements to find the named element
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    var result = FindDescendant(child, name);
                    if (result != null)
                        return result;
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Works out which side of the module a port sits on by comparing its ImagePortOffset,
        /// stored as fractions of the image width and height, with each other port whose x fraction
        /// is above zero and not exactly 1. A larger horizontal difference gives 0 when the port
        /// lies left of the reference and 1 when right; otherwise 2 when above and 3 when below.
        /// The last reference compared wins, and with no usable reference the result stays 0.
        /// </summary>
        void GetPortPostion(ref APModule module, int rel_port_index, out int position)
        {
            position = 0;
            double x_diff = 0;
            double y_diff = 0;
            for (int i = 0; i < 3; i++)
            {
                if (i != rel_port_index &&
                    module.ImagePortOffset[i, 0] >= 0 &&
                    module.ImagePortOffset[i, 0] != 0 &&
                    module.ImagePortOffset[i, 0] != 1)
                {
                    x_diff = module.ImagePortOffset[rel_port_index, 0] - module.ImagePortOffset[i, 0];
                    y_diff = module.ImagePortOffset[rel_port_index, 1] - module.ImagePortOffset[i, 1];
                    // Example: port (0.2, 0.5) against (0.5, 0.5) gives dx -0.3, so 0; port (0.5,
                    // 0.9) against (0.5, 0.5) gives dy 0.4, so 3.
                    if (Math.Abs(x_diff) > Math.Abs(y_diff))
                    {
                        if (x_diff < 0)
                        {
                            position = 0;
                        }
                        else
                        {
                            position = 1;
                        }
                    }
                    else
                    {
                        if (y_diff < 0)
                        {
                            position = 2;
                        }
                        else
                        {
                            position = 3;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the connection lines between the selected modules and their neighbors. Selected
        /// items are visited at even positions first and odd positions second, and every visited
        /// module goes into done, so a link whose neighbor was already visited is skipped and each
        /// link is drawn from one side only. The arrays ports, sport, txt, subsystems and port_pos
        /// are created once per call, so entries carry over from one module to the next unless
        /// overwritten. Any exception returns null.
        /// </summary>
        List<Path> CalculateNeighbors(ListView view, ref List<Tuple<Point, Point>> marked_areas)
        {
            try
            {
                List<ushort> done = new List<ushort>(); ;
                List<Path> hidden = new List<Path>();

                double height = 20;

                bool[] ports = { true, true, true };
                bool[] sport = { true, true, true };
                string[] txt = { "", "", "" };
                byte[] subsystems = new byte[3];
                int[] port_pos = new int[3];

                for (int i = 0; i < view.SelectedItems.Count; i += 2)
                {
                    int j;
                    APModule module = view.SelectedItems[i] as APModule;
                    if (module != null)
                    {
                        done.Add(module.APIndex);
                        APHealthPossibilityErrorType[] neighbor_error = new APHealthPossibilityErrorType[3];
                        Point[] port = new Point[3] { new Point(-1, -1), new Point(-1, -1), new Point(-1, -1) };
                        Point[] neigh_port = new Point[3] { new Point(-1, -1), new Point(-1, -1), new Point(-1, -1) };

                        var container = view.ItemContainerGenerator.ContainerFromItem(view.SelectedItems[i]) as ListViewItem;
                        var img = FindDescendant(container, "module_image") as Image;
                        if (img != null)
                        {
                            // Per-module leg length: image height / 12.5 plus (APIndex * 3) modulo
                            // 50, since * and % bind left to right; a 250 high image with APIndex
                            // 7 gives 20 + 21 = 41, so modules with different indices get first
                            // legs of different lengths.
                            height = img.ActualHeight / 12.5 + module.APIndex * 3 % 50;
                            for (int r = 0; r < 3; r++)
                            {
                                // A negative offset marks a port the module does not have; (-1,-1)
                                // keeps it out of the drawing step below.
                                if (module.ImagePortOffset[r, 0] < 0 || module.ImagePortOffset[r, 1] < 0)
                                {
                                    port[r] = new Point(-1, -1);
                                }
                                else
                                {
                                    // The port point is the offset fraction scaled by the image's
                                    // desired size and translated into mainGrid coordinates, which
                                    // every marker and line calculation uses.
                                    port[r] = img.TranslatePoint(new Point(img.DesiredSize.Width * module.ImagePortOffset[r, 0], img.DesiredSize.Height * module.ImagePortOffset[r, 1]), mainGrid);
                                    if (port[r].X < 0)
                                    {
                                        // it is probably not allowed to do marked area calc here respectively esthetic assumption that the line is not longer than max port offset gap
                                        port[r].X = 0;
                                        // The cleared flag makes this port's connection use a zero
                                        // first-leg offset below.
                                        ports[r] = false;
                                    }
                                }
                            }
                        }

                        for (j = 0; j < 3; j++)
                        {
                            if (module != null && module.Neighbors[j] >= 0)
                            {
                                // Neighbors holds APIndex values, negative for an unconnected
                                // port; the neighbor is looked up among all items, not only the
                                // selected ones.
                                var neigh_module = view.Items.Cast<APModule>().Where(p => p.APIndex == module.Neighbors[j]).FirstOrDefault();
                                if (neigh_module != null)
                                {
                                    if (done.IndexOf(neigh_module.APIndex) == -1)
                                    {
                                        // port_index is the neighbor's port that points back to
                                        // this module; a one-sided link gives -1 and nothing is
                                        // drawn for it.
                                        int port_index = Array.IndexOf(neigh_module.Neighbors, module.APIndex);
                                        if (port_index >= 0)
                                        {
                                            container = view.ItemContainerGenerator.ContainerFromItem(neigh_module) as ListViewItem;
                                            img = FindDescendant(container, "module_image") as Image;
                                            if (img != null)
                                            {
                                                neigh_port[j] = img.TranslatePoint(new Point(img.DesiredSize.Width * neigh_module.ImagePortOffset[port_index, 0], img.DesiredSize.Height * neigh_module.ImagePortOffset[port_index, 1]), mainGrid);
                                                if (neigh_port[j].X < 0)
                                                {
                                                    // it is probably not allowed to do marked area calc here respectively esthetic assumption that the line is not longer than max port offset gap
                                                    neigh_port[j].X = 0;
                                                    sport[j] = false;
                                                }
                                            }

                                            // Only the neighbor's error for that returning port is
                                            // kept, and only when its error list is long enough to
                                            // hold it.
                                            if (neigh_module.ActualAPHealthStatus != null && neigh_module.ActualAPHealthStatus.ErrorProbabilty != null && neigh_module.ActualAPHealthStatus.ErrorProbabilty.Count > port_index)
                                                neighbor_error[j] = neigh_module.ActualAPHealthStatus.ErrorProbabilty[port_index];
                                            txt[j] = "Port Name:   " + neigh_module.APPortName[port_index] + "\nNeighbor ID: " + module.APIndex.ToString();
                                            subsystems[j] = neigh_module.APSubSystem;
                                            GetPortPostion(ref neigh_module, port_index, out port_pos[j]);
                                        }
                                    }
                                }
                            }
                        }

                        bool line_dir = false;
                        if (port[0].X <= 0)
                        {
                            if (!(port[1].X <= 0) && !(port[2].X <= 0))
                            {
                                var x_max = port[1].X;
                                var x_min = port[2].X;
                                var y_max = port[1].Y;
                                var y_min = port[2].Y;

                                if (Math.Abs(x_min - x_max) > Math.Abs(y_min - y_max))
                                {
                                    line_dir = true;
                                }
                            }
                        }
                        else if (port[1].X <= 0)
                        {
                            if (!(port[0].X <= 0) && !(port[2].X <= 0))
                            {
                                var x_max = port[0].X;
                                var x_min = port[2].X;
                                var y_max = port[0].Y;
                                var y_min = port[2].Y;

                                if (Math.Abs(x_min - x_max) > Math.Abs(y_min - y_max))
                                {
                                    line_dir = true;
                                }
                            }
                        }
                        else
                        {
                            if (!(port[0].X <= 0) && !(port[1].X <= 0))
                            {
                                var x_max = port[0].X;
                                var x_min = port[1].X;
                                var y_max = port[0].Y;
                                var y_min = port[1].Y;

                                if (Math.Abs(x_min - x_max) > Math.Abs(y_min - y_max))
                                {
                                    line_dir = true;
                                }
                            }
                        }

                        int m = 0;
                        for (int k = 0; k < 3; k++)
                        {
                            // A connection is drawn only when this port exists and lies below the
                            // top edge and the neighbor port was found; neigh_port entries start
                            // at (-1,-1), so a skipped neighbor fails the X check.
                            if (port[k].X >= 0 && port[k].Y > 0 && neigh_port[k].X >= 0)
                            { // neighbor module exists and has valid position
                                var brush = new SolidColorBrush(Color.FromArgb(255, 0, 145, 220)); //blue
                                if (module.ActualAPHealthStatus != null)
                                {
                                    if (module.ActualAPHealthStatus.ErrorProbabilty != null && module.ActualAPHealthStatus.ErrorProbabilty.Count > k)
                                    {
                                        // The two error values are combined with a bitwise OR: 1
                                        // and 2 give 3, drawn red; 1 and 0 give 1, orange; 0 and 0
                                        // keep the blue default.
                                        if (((int)module.ActualAPHealthStatus.ErrorProbabilty[k] | (int)neighbor_error[k]) >= 2)
                                        {
                                            brush = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));  // red
                                        }
                                        else if (((int)module.ActualAPHealthStatus.ErrorProbabilty[k] | (int)neighbor_error[k]) >= 1)
                                        {
                                            brush = new SolidColorBrush(Color.FromArgb(255, 255, 165, 0)); // orange
                                        }
                                    }
                                }

                                List<Path> marked_lines = new List<Path>();

                                Vector offset = Point.Subtract(neigh_port[k], port[k]);
                                // Ports less than 10 units apart are joined by one forced
                                // CreateLine instead of a routed connection.
                                if (Math.Abs(offset.Length) > 10)
                                {//real external line - dont draw lines between ports of same module
                                    int x = 0;
                                    GetPortPostion(ref module, k, out x);

                                    // With grouping on and the two modules in different
                                    // subsystems, fixed side codes replace the computed ones: 1
                                    // then 3 when this module's subsystem is higher, else 0 then
                                    // 2, and the first leg is 20 longer.
                                    if (((bool?)grouping.IsChecked == true) && module.APSubSystem != subsystems[k])
                                    {
                                        if (module.APSubSystem > subsystems[k])
                                        {
                                            marked_lines.AddRange(CreateLines(port[k], neigh_port[k], ports[k] ? height + 20 : 0, line_dir, brush, ref marked_areas, 1, 3));
                                        }
                                        else
                                        {
                                            marked_lines.AddRange(CreateLines(port[k], neigh_port[k], ports[k] ? height + 20 : 0, line_dir, brush, ref marked_areas, 0, 2));
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise the connection leaves by this port's computed
                                        // side and arrives by the side stored for the neighbor's
                                        // port; a port pinned at the left edge gets a zero offset.
                                        marked_lines.AddRange(CreateLines(port[k], neigh_port[k], ports[k] ? height : 0, line_dir, brush, ref marked_areas, x, port_pos[k]));
                                    }
                                }
                                else
                                {
                                    marked_lines.AddRange(CreateLine(port[k], ref neigh_port[k], brush, ref marked_areas, true, 5));
                                }
                                foreach (var ml in marked_lines)
                                {
                                    // Every path from CreateLine carries a LineGeometry, which the
                                    // clipping below edits in place.
                                    LineGeometry lg = ml.Data as LineGeometry;
                                    // Segments entirely below the first row of mainGrid or
                                    // entirely above its top are dropped, and the rest are clamped
                                    // into that band so no segment reaches into the lower row;
                                    // this clipping happens only in the even-position pass.
                                    if (lg.StartPoint.Y > mainGrid.RowDefinitions[0].ActualHeight && lg.EndPoint.Y > mainGrid.RowDefinitions[0].ActualHeight)
                                        continue;
                                    if (lg.StartPoint.Y < 0 && lg.EndPoint.Y < 0)
                                        continue;
                                    if (lg.StartPoint.Y > mainGrid.RowDefinitions[0].ActualHeight)
                                    {
                                        Point p_overgrid = new Point(lg.StartPoint.X, Math.Min(lg.StartPoint.Y, mainGrid.RowDefinitions[0].ActualHeight));
                                        lg.StartPoint = p_overgrid;
                                    }
                                    if (lg.EndPoint.Y > mainGrid.RowDefinitions[0].ActualHeight)
                                    {
                                        Point p_overgrid = new Point(lg.EndPoint.X, Math.Min(lg.EndPoint.Y, mainGrid.RowDefinitions[0].ActualHeight));
                                        lg.EndPoint = p_overgrid;
                                    }
                                    if (lg.StartPoint.Y < 0)
                                    {
                                        Point p_overgrid = new Point(lg.StartPoint.X, Math.Max(lg.StartPoint.Y, 0));
                                        lg.StartPoint = p_overgrid;
                                    }
                                    if (lg.EndPoint.Y < 0)
                                    {
                                        Point p_overgrid = new Point(lg.EndPoint.X, Math.Max(lg.EndPoint.Y, 0));
                                        lg.EndPoint = p_overgrid;
                                    }
                                    hidden.Add(ml);
                                }
                                m++;
                            }
                        }
                    }
                }
                // The odd-position pass computes all three ports without checking for negative
                // offsets and adds its lines without clipping.
                for (int i = 1; i < view.SelectedItems.Count; i += 2)
                {
                    int j;
                    APModule module = view.SelectedItems[i] as APModule;
                    if (module != null)
                    {
                        done.Add(module.APIndex);
                        APHealthPossibilityErrorType[] neighbor_error = new APHealthPossibilityErrorType[3];
                        // These arrays start at (0,0), so a missing image or neighbor fails the Y
                        // greater than 0 tests below and draws nothing.
                        Point[] port = new Point[3];
                        Point[] neigh_port = new Point[3];

                        var container = view.ItemContainerGenerator.ContainerFromItem(view.SelectedItems[i]) as ListViewItem;
                        var img = FindDescendant(container, "module_image") as Image;
                        if (img != null)
                        {
                            height = img.ActualHeight / 12.5 + module.APIndex * 3 % 50;
                            port[0] = img.TranslatePoint(new Point(img.DesiredSize.Width * module.ImagePortOffset[0, 0], img.DesiredSize.Height * module.ImagePortOffset[0, 1]), mainGrid);
                            if (port[0].X < 0)
                            {
                                // it is probably not allowed to do marked area calc here respectively esthetic assumption that the line is not longer than max port offset gap
                                port[0].X = 0;
                            }
                            port[1] = img.TranslatePoint(new Point(img.DesiredSize.Width * module.ImagePortOffset[1, 0], img.DesiredSize.Height * module.ImagePortOffset[1, 1]), mainGrid);
                            if (port[1].X < 0)
                            {
                                // it is probably not allowed to do marked area calc here respectively esthetic assumption that the line is not longer than max port offset gap
                                port[1].X = 0;
                            }
                            port[2] = img.TranslatePoint(new Point(img.DesiredSize.Width * module.ImagePortOffset[2, 0], img.DesiredSize.Height * module.ImagePortOffset[2, 1]), mainGrid);
                            if (port[2].X < 0)
                            {
                                // it is probably not allowed to do marked area calc here respectively esthetic assumption that the line is not longer than max port offset gap
                                port[2].X = 0;
                            }
                        }

                        for (j = 0; j < 3; j++)
                        {
                            if (module != null && module.Neighbors[j] >= 0)
                            {
                                var neigh_module = view.Items.Cast<APModule>().Where(p => p.APIndex == module.Neighbors[j]).FirstOrDefault();
                                if (neigh_module != null)
                                {
                                    if (done.IndexOf(neigh_module.APIndex) == -1)
                                    {
                                        int port_index = Array.IndexOf(neigh_module.Neighbors, module.APIndex);
                                        if (port_index >= 0)
                                        {
                                            container = view.ItemContainerGenerator.ContainerFromItem(neigh_module) as ListViewItem;
                                            img = FindDescendant(container, "module_image") as Image;
                                            if (img != null)
                                            {
                                                neigh_port[j] = img.TranslatePoint(new Point(img.DesiredSize.Width * neigh_module.ImagePortOffset[port_index, 0], img.DesiredSize.Height * neigh_module.ImagePortOffset[port_index, 1]), mainGrid);
                                                if (neigh_port[j].X < 0)
                                                {
                                                    // it is probably not allowed to do marked area calc here respectively esthetic assumption that the line is not longer than max port offset gap
                                                    neigh_port[j].X = 0;
                                                    sport[j] = false;
                                                }
                                            }

                                            if (neigh_module.ActualAPHealthStatus != null && neigh_module.ActualAPHealthStatus.ErrorProbabilty != null && neigh_module.ActualAPHealthStatus.ErrorProbabilty.Count > port_index)
                                                neighbor_error[j] = neigh_module.ActualAPHealthStatus.ErrorProbabilty[port_index];
                                            txt[j] = "Port Name:   " + neigh_module.APPortName[port_index] + "\nNeighbor ID: " + module.APIndex.ToString();
                                            subsystems[j] = neigh_module.APSubSystem;
                                            GetPortPostion(ref neigh_module, port_index, out port_pos[j]);
                                        }
                                    }
                                }
                            }
                        }

                        bool line_dir = false;
                        if (port[0].X <= 0)
                        {
                            if (!(port[1].X <= 0) && !(port[2].X <= 0))
                            {
                                var x_max = port[1].X;
                                var x_min = port[2].X;
                                var y_max = port[1].Y;
                                var y_min = port[2].Y;

                                if (Math.Abs(x_min - x_max) > Math.Abs(y_min - y_max))
                                {
                                    line_dir = true;
                                }
                            }
                        }
                        else if (port[1].X <= 0)
                        {
                            if (!(port[0].X <= 0) && !(port[2].X <= 0))
                            {
                                var x_max = port[0].X;
                                var x_min = port[2].X;
                                var y_max = port[0].Y;
                                var y_min = port[2].Y;

                                if (Math.Abs(x_min - x_max) > Math.Abs(y_min - y_max))
                                {
                                    line_dir = true;
                                }
                            }
                        }
                        else
                        {
                            if (!(port[0].X <= 0) && !(port[1].X <= 0))
                            {
                                var x_max = port[0].X;
                                var x_min = port[1].X;
                                var y_max = port[0].Y;
                                var y_min = port[1].Y;

                                if (Math.Abs(x_min - x_max) > Math.Abs(y_min - y_max))
                                {
                                    line_dir = true;
                                }
                            }
                        }

                        int m = 0;
                        for (int k = 0; k < 3; k++)
                        {
                            if (port[k].X >= 0 && port[k].Y > 0 && neigh_port[k].X >= 0 && neigh_port[k].Y > 0 && neigh_port[k].Y > 0)
                            { // neighbor module exists and has valid position
                                var brush = new SolidColorBrush(Color.FromArgb(255, 0, 145, 220)); //blue
                                if (module.ActualAPHealthStatus != null)
                                {
                                    if (module.ActualAPHealthStatus.ErrorProbabilty != null && module.ActualAPHealthStatus.ErrorProbabilty.Count > k)
                                    {
                                        if (((int)module.ActualAPHealthStatus.ErrorProbabilty[k] | (int)neighbor_error[k]) >= 2)
                                        {
                                            brush = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));  // red
                                        }
                                        else if (((int)module.ActualAPHealthStatus.ErrorProbabilty[k] | (int)neighbor_error[k]) >= 1)
                                        {
                                            brush = new SolidColorBrush(Color.FromArgb(255, 255, 165, 0)); // orange
                                        }
                                    }
                                }

                                List<Path> marked_lines = new List<Path>();

                                Vector offset = Point.Subtract(neigh_port[k], port[k]);
                                if (Math.Abs(offset.Length) > 10)
                                {//real external line - dont draw lines between ports of same module
                                    int x = 0;
                                    GetPortPostion(ref module, k, out x);

                                    if (((bool?)grouping.IsChecked == true) && module.APSubSystem != subsystems[k])
                                    {
                                        if (module.APSubSystem > subsystems[k])
                                        {
                                            marked_lines.AddRange(CreateLines(port[k], neigh_port[k], ports[k] ? height + 20 : 0, line_dir, brush, ref marked_areas, 1, 3));
                                        }
                                        else
                                        {
                                            marked_lines.AddRange(CreateLines(port[k], neigh_port[k], ports[k] ? height + 20 : 0, line_dir, brush, ref marked_areas, 0, 2));
                                        }
                                    }
                                    else
                                    {
                                        marked_lines.AddRange(CreateLines(port[k], neigh_port[k], ports[k] ? height : 0, line_dir, brush, ref marked_areas, x, port_pos[k]));
                                    }
                                }
                                else
                                {
                                    marked_lines.AddRange(CreateLine(port[k], ref neigh_port[k], brush, ref marked_areas, true, 5));
                                }
                                foreach (var ml in marked_lines)
                                {
                                    hidden.Add(ml);
                                }
                                m++;
                            }
                        }
                    }
                }

                // hidden holds the connections from both passes, in visiting order.
                return hidden;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Creates the marker paths for ports of the selected modules, or of every item when
        /// show_pu_ids is set, in which case PU ID texts and a module index label are added too.
        /// Ports at x offset exactly 0 or 1 are edge ports drawn as rectangles, the rest as
        /// circles, and each marker's reserved box is appended to marked_areas for the line router.
        /// A module without an image makes the whole call return null, discarding markers built so
        /// far.
        /// </summary>
        List<Path> CalculatePorts(ListView view, ref List<Tuple<Point, Point>> marked_areas, bool show_pu_ids)
        {
            try
            {
                List<Path> hidden = new List<Path>();
                List<ushort> done = new List<ushort>(); ;
                // The loop bound is re-evaluated each pass and switches between all items and the
                // selection according to show_pu_ids.
                for (int i = 0; i < (show_pu_ids ? view.Items.Count : view.SelectedItems.Count); i++)
                {
                    int j;
                    APModule module = null;
                    if (show_pu_ids)
                        module = view.Items[i] as APModule;
                    else
                        module = view.SelectedItems[i] as APModule;

                    if (module != null)
                    {
                        done.Add(module.APIndex);
                        APHealthPossibilityErrorType[] neighbor_error = new APHealthPossibilityErrorType[3];
                        string[] txt = { "", "", "" };
                        int[] neigh_port_side = new int[3];
                        double[] neigh_pu_id = { -1, -1, -1 };
                        double[] neigh_height = new double[3];
                        double[] neigh_width = new double[3];
                        bool[] sport = new bool[3];
                        Point[] port = new Point[3] { new Point(-1, -1), new Point(-1, -1), new Point(-1, -1) };
                        Point[] neigh_port = new Point[3];

                        var container = view.ItemContainerGenerator.ContainerFromItem(module) as ListViewItem;
                        var img = FindDescendant(container, "module_image") as Image;
                        Point module_position = new Point(0, 0);
                        if (img != null)
                        {
                            for (int r = 0; r < 3; r++)
                            {
                                if (module.ImagePortOffset[r, 0] < 0 || module.ImagePortOffset[r, 1] < 0)
                                {
                                    port[r] = new Point(-1, -1);
                                }
                                else
                                {
                                    port[r] = img.TranslatePoint(new Point(img.DesiredSize.Width * module.ImagePortOffset[r, 0], img.DesiredSize.Height * module.ImagePortOffset[r, 1]), mainGrid);
                                }
                            }

                            module_position = img.TranslatePoint(new Point(img.DesiredSize.Width / 2, 0), mainGrid);
                        }
                        else
                        {
                            return null;
                        }

                        for (j = 0; j < 3; j++)
                        {
                            if (module != null && module.Neighbors[j] >= 0)
                            {
                                var neigh_module = view.Items.Cast<APModule>().Where(p => p.APIndex == module.Neighbors[j]).FirstOrDefault();
                                // In PU ID mode neighbors already visited are still processed,
                                // because every module draws its own ports there.
                                if (neigh_module != null && (!done.Contains(neigh_module.APIndex) || show_pu_ids))
                                {
                                    int port_index = Array.IndexOf(neigh_module.Neighbors, module.APIndex);
                                    if (port_index >= 0)
                                    {
                                        container = view.ItemContainerGenerator.ContainerFromItem(neigh_module) as ListViewItem;
                                        var neigh_img = FindDescendant(container, "module_image") as Image;
                                        if (neigh_img != null)
                                        {
                                            neigh_port[j] = neigh_img.TranslatePoint(new Point(neigh_img.DesiredSize.Width * neigh_module.ImagePortOffset[port_index, 0], neigh_img.DesiredSize.Height * neigh_module.ImagePortOffset[port_index, 1]), mainGrid);
                                            // A neighbor port outside the grid width or outside
                                            // the first row is flagged in sport and gets no
                                            // marker.
                                            if (neigh_port[j].X < 0 || neigh_port[j].Y < 0 || neigh_port[j].X > mainGrid.ActualWidth || neigh_port[j].Y > mainGrid.RowDefinitions[0].ActualHeight)
                                            {
                                                neigh_port[j].X = 0;
                                                sport[j] = false;
                                            }
                                            else
                                            {
                                                sport[j] = true;
                                                if (neigh_module.ActualAPHealthStatus != null && neigh_module.ActualAPHealthStatus.ErrorProbabilty != null && neigh_module.ActualAPHealthStatus.ErrorProbabilty.Count > port_index)
                                                    neighbor_error[j] = neigh_module.ActualAPHealthStatus.ErrorProbabilty[port_index];
                                                // Tooltip for the neighbor-side marker: the
                                                // neighbor's port name, its PU ID and this module's
                                                // APIndex.
                                                txt[j] = "Port Name:\t" + neigh_module.APPortName[port_index] + "\nPU ID:\t\t" + APHelpers.GetPUID(neigh_module, port_index).ToString() + "\nNeighbor ID:\t" + module.APIndex.ToString();

                                                neigh_pu_id[j] = APHelpers.GetPUID(neigh_module, port_index);
                                                // Edge side of the neighbor port: 1 for the left
                                                // edge (x 0), 2 for the right edge (x 1), and 0 for
                                                // other positions, which get a circle.
                                                if (neigh_module.ImagePortOffset[port_index, 0] == 0 || neigh_module.ImagePortOffset[port_index, 0] == 1)
                                                {
                                                    if (neigh_module.ImagePortOffset[port_index, 0] == 0)
                                                    {
                                                        neigh_port_side[j] = 1;
                                                    }
                                                    else
                                                    {
                                                        neigh_port_side[j] = 2;
                                                    }
                                                }

                                                neigh_height[j] = neigh_img.ActualHeight;
                                                neigh_width[j] = neigh_img.ActualWidth;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        for (int k = 0; k < 3; k++)
                        { // draw ports
                            // Own ports are drawn only inside the first row of mainGrid, with X
                            // from 0 up to the grid width and Y strictly above 0.
                            if (port[k].X >= 0 && port[k].Y > 0 && port[k].X < mainGrid.ActualWidth && port[k].Y < mainGrid.RowDefinitions[0].ActualHeight)
                            {
                                var brush = new SolidColorBrush(Color.FromArgb(255, 0, 145, 220)); //blue
                                if (module.ActualAPHealthStatus != null)
                                {
                                    if (module.ActualAPHealthStatus.ErrorProbabilty != null && module.ActualAPHealthStatus.ErrorProbabilty.Count > k)
                                    {
                                        if (((int)module.ActualAPHealthStatus.ErrorProbabilty[k] | (int)neighbor_error[k]) >= 2)
                                        {
                                            brush = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));  //red
                                        }
                                        else if (((int)module.ActualAPHealthStatus.ErrorProbabilty[k] | (int)neighbor_error[k]) >= 1)
                                        {
                                            brush = new SolidColorBrush(Color.FromArgb(255, 255, 165, 0));  //orange
                                        }
                                    }
                                }

                                Path p1 = null;
                                Path p2 = null;
                                Path p3 = null;
                                Path p4 = null;

                                if (module.ImagePortOffset[k, 0] == 0 || module.ImagePortOffset[k, 0] == 1)
                                {
                                    Tuple<Point, Point> area = null;
                                    // has_neighbor uses Neighbors[k] greater than 0, so a port
                                    // linked to APIndex 0 is drawn grey and gets no double-click
                                    // handler.
                                    p1 = CreateRectangle(port[k], brush, img.ActualWidth, img.ActualHeight, out area, module.ImagePortOffset[k, 0] == 1, module.Neighbors[k] > 0);
                                    if (show_pu_ids)
                                    {
                                        // PU IDs are formatted with en-US so fractions use a dot;
                                        // whole values draw white and fractional ones pale yellow,
                                        // so 3 is white and 3.5 yellow.
                                        p3 = CreateText(
                                            APHelpers.GetPUID(module, k).ToString(CultureInfo.GetCultureInfo("en-US")),
                                            port[k],
                                            APHelpers.GetPUID(module, k) % 1 == 0 ? Brushes.White : new SolidColorBrush(Color.FromArgb(255, 255, 255, 158)),
                                            img.ActualWidth,
                                            img.ActualHeight,
                                            true,
                                            module.ImagePortOffset[k, 0] == 0);
                                    }
                                    marked_areas.Add(area);
                                }
                                else
                                {
                                    Tuple<Point, Point> area = null;
                                    p1 = CreateCircle(port[k], brush, img.ActualHeight, out area, module.Neighbors[k] > 0);

                                    if (show_pu_ids)
                                    {
                                        p3 = CreateText(
                                            APHelpers.GetPUID(module, k).ToString(CultureInfo.GetCultureInfo("en-US")),
                                            port[k],
                                            APHelpers.GetPUID(module, k) % 1 == 0 ? Brushes.White : new SolidColorBrush(Color.FromArgb(255, 255, 255, 158)), img.ActualWidth,
                                            img.ActualHeight,
                                            false,
                                            false);
                                    }
                                    marked_areas.Add(area);
                                }

                                if (module.Neighbors[k] > 0)
                                {
                                    // On a double-click Circle_MouseDown selects the neighbor
                                    // attached to the nearest port.
                                    p1.AddHandler(MouseDownEvent, new MouseButtonEventHandler(Circle_MouseDown));
                                }

                                // Own-port tooltip: port name, PU ID and the linked neighbor's
                                // APIndex.
                                p1.ToolTip = "Port Name:\t" + module.APPortName[k] + "\nPU ID:\t\t" + APHelpers.GetPUID(module, k).ToString() + "\nNeighbor ID:\t" + module.Neighbors[k].ToString();
                                hidden.Add(p1);

                                if (show_pu_ids)
                                {
                                    hidden.Add(p3);
                                    if (module.Neighbors[k] > 0)
                                    {
                                        p3.AddHandler(MouseDownEvent, new MouseButtonEventHandler(Circle_MouseDown));
                                    }
                                }

                                // Neighbor-side markers are added only outside PU ID mode and only
                                // for neighbor ports that passed the visibility check.
                                if (!show_pu_ids && sport[k])
                                {
                                    if (neigh_port_side[k] > 0)
                                    {
                                        Tuple<Point, Point> area = null;
                                        // x_right is true unless the neighbor port is on the left
                                        // edge, the same rule as for own ports.
                                        p2 = CreateRectangle(neigh_port[k], brush, neigh_width[k], neigh_height[k], out area, neigh_port_side[k] != 1);
                                        if (show_pu_ids)
                                        {
                                            p4 = CreateText(
                                                neigh_pu_id[k].ToString(CultureInfo.GetCultureInfo("en-US")), neigh_port[k],
                                                neigh_pu_id[k] % 1 == 0 ? Brushes.White : new SolidColorBrush(Color.FromArgb(255, 255, 255, 158)),
                                                img.ActualWidth,
                                                img.ActualHeight,
                                                true,
                                                neigh_port_side[k] == 1);
                                        }
                                        marked_areas.Add(area);
                                    }
                                    else
                                    {
                                        Tuple<Point, Point> area = null;
                                        p2 = CreateCircle(neigh_port[k], brush, neigh_height[k], out area);
                                        if (show_pu_ids)
                                        {
                                            p4 = CreateText(
                                                neigh_pu_id[k].ToString(CultureInfo.GetCultureInfo("en-US")), neigh_port[k],
                                                neigh_pu_id[k] % 1 == 0 ? Brushes.White : new SolidColorBrush(Color.FromArgb(255, 255, 255, 158)),
                                                img.ActualWidth,
                                                img.ActualHeight,
                                                false,
                                                false);
                                        }
                                        marked_areas.Add(area);
                                    }

                                    p2.ToolTip = txt[k];
                                    hidden.Add(p2);
                                    if (show_pu_ids)
                                    {
                                        hidden.Add(p4);
                                    }
                                }
                            }
                        }
                        // The index label sits at the top centre of the image, pushed down by a
                        // twentieth of its height and drawn with double the reference height, so a
                        // 200 high image gives font size 20; images over 250 high get a stroke of
                        // 2.
                        if (show_pu_ids && module_position.X >= 0 && module_position.X < mainGrid.ActualWidth && module_position.Y < mainGrid.RowDefinitions[0].ActualHeight)
                        {
                            module_position.Y = module_position.Y + (img.ActualHeight / 20);
                            hidden.Add(CreateText(module.APIndex.ToString(CultureInfo.GetCultureInfo("en-US")), module_position, new SolidColorBrush(Color.FromArgb(255, 0, 145, 220)), img.ActualWidth, img.ActualHeight * 2, false, false, img.ActualHeight > 250 ? 2 : 1));
                        }
                    }
                }
                return hidden;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Reacts to a change of module selection in three stages: it focuses and centres the
        /// selected module and updates junction and tab state, redraws the overlay, and then
        /// refills the add popup's port list and port filter for the new selection.
        /// </summary>
        void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ListView view = sender as ListView;
                if (view == null) return;

                // the actual appview is stored in DataContext of the ListView, always present
                APNetworkViewModel model = view.DataContext as APNetworkViewModel;

                // server side deselect by clicking on free space
                if (view.SelectedItems.Count != view.Items.Count)
                {
                    APModule module = view.SelectedItem as APModule;
                    if (module != null)
                    {
                        var container = listView.ItemContainerGenerator.ContainerFromItem(module) as ListViewItem;
                        if (container != null && !container.IsFocused)
                            container.Focus();
                        ItemsControlExtensions.ScrollToCenterOfView(view, module);

                        // For a junction module only the module whose APIndex equals its
                        // JunctionNeighbor gets JunctionVisible; selecting any other module hides
                        // them all.
                        if (module.Junction)
                        {
                            try
                            {
                                // An exception in either loop returns from the whole handler,
                                // skipping the redraw and the port list refill.
                                foreach (APModule am in view.Items)
                                {
                                    if (am != null && module.JunctionNeighbor == am.APIndex)
                                    {
                                        am.JunctionVisible = true;
                                    }
                                    else
                                    {
                                        am.JunctionVisible = false;
                                    }
                                }
                            }
                            catch { return; }
                        }
                        else
                        {
                            try
                            {
                                foreach (APModule am in view.Items)
                                {
                                    am.JunctionVisible = false;
                                }
                            }
                            catch { return; }
                        }
                        try
                        {
                            var selectedTab = ((TabItem)APTabControl.SelectedItem);
                            if (selectedTab != null)
                            {
                                // Header text is compared literally, so renaming a tab in XAML has
                                // to be mirrored here; a module with SubVisible false moves the
                                // view off the IO-Link tabs to AP Info.
                                if (((TabItem)APTabControl.SelectedItem).Header.ToString() == "IO-Link MTU" || ((TabItem)APTabControl.SelectedItem).Header.ToString() == "IO-Link")
                                {
                                    if (module.SubVisible == false)
                                    {
                                        foreach (TabItem tabItem in APTabControl.Items)
                                        {
                                            if (tabItem.Header.ToString() == "AP Info")
                                            {
                                                this.APTabControl.SelectedItem = tabItem;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }

                // delete previous result from canvas
                for (int i = testGrid.Children.Count - 1; i >= 0; i--)
                {
                    // The loop runs from the end so removing children does not shift the ones
                    // still to be visited; only Line and Path children are removed and other
                    // overlay content stays.
                    UIElement uie = testGrid.Children[i];
                    if (uie is Line || uie is Path)
                    {
                        testGrid.Children.Remove(uie);
                    }
                }

                // check which info is visible
                bool mankaIDvisible = false;
                List<Tuple<Point, Point>> marked_areas = new List<Tuple<Point, Point>>();
                List<Path> neigh_ports = null;
                List<Path> hl = null;
                if (model != null && model.MankaIdsVisible)
                {
                    mankaIDvisible = true;
                }
                if (showneighbors != null && showneighbors.IsChecked == true)
                {
                    // calculate port position of selected module
                    if (model != null && model.MankaIdsVisible)
                        mankaIDvisible = true;

                    // Ports go first because they fill marked_areas, which the neighbor lines then
                    // route around.
                    neigh_ports = CalculatePorts(view, ref marked_areas, mankaIDvisible);
                    hl = CalculateNeighbors(view, ref marked_areas);
                }
                else if (mankaIDvisible)
                {
                    neigh_ports = CalculatePorts(listView, ref marked_areas, mankaIDvisible);
                }

                // draw halos
                if (hl != null)
                {
                    // Lines are added before the port paths, so the markers render on top of them.
                    foreach (var path in hl)
                    {
                        testGrid.Children.Add(path);
                    }
                }

                // draw ports
                if (neigh_ports != null)
                {
                    foreach (Path path in neigh_ports)
                    {
                        if (path != null)
                            testGrid.Children.Add(path);
                    }
                }
            }
            catch { }

            // refill port combobox
            try
            {
                // The catalogue view and model are read from the control itself, independent of
                // the sender, so this stage runs even when the redraw above failed.
                var collectionView = APModules.ItemsSource as ListCollectionView;
                var ap_network_model = userCtrl.DataContext as APNetworkViewModel;
                if (ap_network_model != null)
                {
                    if (ap_network_model.SelectedItem == null)
                    {
                        // Without a selected module the new module defaults to APIndex 1, and with
                        // an empty module list the port filter is removed so the whole catalogue
                        // is offered.
                        ModuleAddAPIndex.Text = "1";
                        if (ap_network_model.APList == null || ap_network_model.APList.Count == 0)
                        {
                            groupModuleAddFilter.RemoveFilter(this.filter_port);

                            if (collectionView != null)
                            {
                                collectionView.Filter = groupModuleAddFilter.Filter;
                            }
                        }
                    }
                    else
                    {
                        // With a selection the index after it is suggested.
                        ModuleAddAPIndex.Text = (ap_network_model.SelectedItem.APIndex + 1).ToString();
                    }
                    ModuleAddPort.Items.Clear();
                    if (ap_network_model.SelectedItem != null)
                    {
                        // Port entries are labelled IN, OUT or T followed by the port name; later
                        // code identifies the port only by these prefixes.
                        string pn1 = String.Format("IN ({0})", ap_network_model.SelectedItem.APPortName[(int)APPort.IN]);
                        string pn3 = String.Format("OUT ({0})", ap_network_model.SelectedItem.APPortName[(int)APPort.OUT]);
                        string pn2 = String.Format("T ({0})", ap_network_model.SelectedItem.APPortName[(int)APPort.T]);

                        if (ap_network_model.SelectedItem.APPortAvailability[(int)APPort.IN])
                        {
                            ModuleAddPort.Items.Add(pn1);
                        }
                        if (ap_network_model.SelectedItem.APPortAvailability[(int)APPort.OUT])
                        {
                            ModuleAddPort.Items.Add(pn3);
                        }
                        if (ap_network_model.SelectedItem.APPortAvailability[(int)APPort.T])
                        {
                            ModuleAddPort.Items.Add(pn2);
                        }

                        // default focus on out port
                        ModuleAddPort.SelectedIndex = -1;
                        // The last entry starting with OUT becomes selected; without one, Math.Max
                        // turns -1 into 0, so entries IN and T select IN.
                        for (int i = 0; i < ModuleAddPort.Items.Count; i++)
                        {
                            if (ModuleAddPort.Items[i].ToString().StartsWith("OUT", StringComparison.OrdinalIgnoreCase))
                            {
                                ModuleAddPort.SelectedIndex = i;
                            }
                        }
                        if (ModuleAddPort.Items.Count > 0)
                        {
                            ModuleAddPort.SelectedIndex = Math.Max(ModuleAddPort.SelectedIndex, 0);
                        }

                        try
                        {
                            // compatible ports are ok
                            bool incompatible_port = true;
                            if (ModuleAddPort.SelectedItem != null)
                            {
                                // input selected -> new out ports
                                if (ModuleAddPort.SelectedItem.ToString().StartsWith("IN", StringComparison.OrdinalIgnoreCase) &&
                                    actualModuleAddFilter.PortDirection.Equals(APPort.IN.ToString()) &&
                                    actualModuleAddFilter.FieldbusType.Equals(ap_network_model.SelectedItem.APPortFieldbusType[(int)APPort.IN]) && APHelpers.CheckCompatibleConnectorType(actualModuleAddFilter.ConnectorType, ap_network_model.SelectedItem.APPortConnectorType[(int)APPort.IN]) == true)
                                {
                                    incompatible_port = false;
                                }
                                // output selected -> new input or t ports
                                else if (ModuleAddPort.SelectedItem.ToString().StartsWith("OUT", StringComparison.OrdinalIgnoreCase) &&
                                    actualModuleAddFilter.PortDirection.Equals(APPort.OUT.ToString()) &&
                                    actualModuleAddFilter.FieldbusType.Equals(ap_network_model.SelectedItem.APPortFieldbusType[(int)APPort.OUT]) && APHelpers.CheckCompatibleConnectorType(actualModuleAddFilter.ConnectorType, ap_network_model.SelectedItem.APPortConnectorType[(int)APPort.OUT]) == true)
                                {
                                    incompatible_port = false;
                                }
                                // output selected -> new input or t ports
                                else if (ModuleAddPort.SelectedItem.ToString().StartsWith("T", StringComparison.OrdinalIgnoreCase) &&
                                    actualModuleAddFilter.PortDirection.Equals(APPort.OUT.ToString()) &&
                                    actualModuleAddFilter.FieldbusType.Equals(ap_network_model.SelectedItem.APPortFieldbusType[(int)APPort.T]) && APHelpers.CheckCompatibleConnectorType(actualModuleAddFilter.ConnectorType, ap_network_model.SelectedItem.APPortConnectorType[(int)APPort.T]) == true)
                                {
                                    incompatible_port = false;
                                }

                                if (incompatible_port == true)
                                {
                                    if (collectionView != null)
                                    {
                                        // The predicate runs once per catalogue entry and rewrites
                                        // actualModuleAddFilter from the selected port on each
                                        // call, so after the view refreshes the record matches the
                                        // port in use. For an IN port it accepts entries with a
                                        // compatible OUT or T port; for OUT or T it accepts
                                        // entries with a compatible IN port.
                                        this.filter_port = new Predicate<object>(o =>
                                        {
                                            var apmodule = o as APModuleId;
                                            if (ModuleAddPort.SelectedItem.ToString().StartsWith("IN", StringComparison.OrdinalIgnoreCase))
                                            {
                                                actualModuleAddFilter.PortDirection = APPort.IN.ToString();
                                                actualModuleAddFilter.FieldbusType = ap_network_model.SelectedItem.APPortFieldbusType[(int)APPort.IN];
                                                actualModuleAddFilter.ConnectorType = ap_network_model.SelectedItem.APPortConnectorType[(int)APPort.IN];
                                                return (apmodule.APPortAvailability[(int)APPort.OUT].Equals(true) && apmodule.APPortFieldbusType[(int)APPort.OUT].Equals(actualModuleAddFilter.FieldbusType) && APHelpers.CheckCompatibleConnectorType(apmodule.APPortConnectorType[(int)APPort.OUT], actualModuleAddFilter.ConnectorType)) || (apmodule.APPortAvailability[(int)APPort.T].Equals(true) && apmodule.APPortFieldbusType[(int)APPort.T].Equals(actualModuleAddFilter.FieldbusType) && APHelpers.CheckCompatibleConnectorType(apmodule.APPortConnectorType[(int)APPort.T], actualModuleAddFilter.ConnectorType));
                                            }
                                            else
                                            {
                                                actualModuleAddFilter.PortDirection = APPort.OUT.ToString();
                                                if (ModuleAddPort.SelectedItem.ToString().StartsWith("OUT", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    actualModuleAddFilter.FieldbusType = ap_network_model.SelectedItem.APPortFieldbusType[(int)APPort.OUT];
                                                    actualModuleAddFilter.ConnectorType = ap_network_model.SelectedItem.APPortConnectorType[(int)APPort.OUT];
                                                }
                                                else
                                                {
                                                    actualModuleAddFilter.FieldbusType = ap_network_model.SelectedItem.APPortFieldbusType[(int)APPort.T];
                                                    actualModuleAddFilter.ConnectorType = ap_network_model.SelectedItem.APPortConnectorType[(int)APPort.T];
                                                }
                                                return apmodule.APPortAvailability[(int)APPort.IN].Equals(true) && apmodule.APPortFieldbusType[(int)APPort.IN].Equals(actualModuleAddFilter.FieldbusType) && APHelpers.CheckCompatibleConnectorType(apmodule.APPortConnectorType[(int)APPort.IN], actualModuleAddFilter.ConnectorType);
                                            }
                                        });

                                        // Reassigning Filter makes the view re-evaluate the
                                        // combined predicates.
                                        groupModuleAddFilter.AddFilter(this.filter_port);
                                        collectionView.Filter = groupModuleAddFilter.Filter;
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Toggles the details of the DataGridRow that contains the expander, found by walking
        /// visual parents; this handler and Expander_Collapsed both flip the row's current
        /// DetailsVisibility rather than setting a fixed value.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            DataGridRow row;
            for (Visual v = sender as Visual; v != null; v = VisualTreeHelper.GetParent(v) as Visual)
            {
                if (v is DataGridRow)
                {
                    row = (DataGridRow)v;
                    row.DetailsVisibility = (row.DetailsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible);
                    break;
                }
            }
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            DataGridRow row;
            for (Visual v = sender as Visual; v != null; v = VisualTreeHelper.GetParent(v) as Visual)
            {
                if (v is DataGridRow)
                {
                    row = (DataGridRow)v;
                    row.DetailsVisibility = (row.DetailsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible);
                    break;
                }
            }
        }

        /// <summary>
        /// The static variants set the details to visible or collapsed outright, matching the
        /// expander's own state.
        /// </summary>
        private void Expander_Expanded_Static(object sender, RoutedEventArgs e)
        {
            DataGridRow row;
            for (Visual v = sender as Visual; v != null; v = VisualTreeHelper.GetParent(v) as Visual)
            {
                if (v is DataGridRow)
                {
                    row = (DataGridRow)v;
                    row.DetailsVisibility = Visibility.Visible;
                    break;
                }
            }
        }

        private void Expander_Collapsed_Static(object sender, RoutedEventArgs e)
        {
            DataGridRow row;
            for (Visual v = sender as Visual; v != null; v = VisualTreeHelper.GetParent(v) as Visual)
            {
                if (v is DataGridRow)
                {
                    row = (DataGridRow)v;
                    row.DetailsVisibility = Visibility.Collapsed;
                    break;
                }
            }
        }

        /// <summary>
        /// Both toggle states recompute the module grid's column widths.
        /// </summary>
        private void ToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            AP_Module_GridView_Resize_Columns(gridModuleList);
        }

        private void ToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            AP_Module_GridView_Resize_Columns(gridModuleList);
        }

        /// <summary>
        /// Splits the first column width of mainGrid 27 to 73 between left and right column groups.
        /// With column 1 visible, columns 1 and 2 take half the left part and columns 3 to 6 a
        /// quarter of the right part, each minus 10: 1000 gives 270 and 710, so 125 and 167.5.
        /// Otherwise columns 7 to 9 share the width minus 55 as 25, 25 and 50 percent: 236.25,
        /// 236.25 and 472.5.
        /// </summary>
        private void gridIOLPortList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DataGrid listView = sender as DataGrid;
            int standard_width = 20;

            if (listView != null)
            {
                // A grid with fewer columns throws part-way through and keeps the widths already
                // set.
                try
                {
                    double overall_width = mainGrid.ColumnDefinitions[0].ActualWidth;
                    double left_grid_width = overall_width * 0.27;
                    double right_grid_width = overall_width * 0.73 - standard_width;
                    if (listView.Columns[1].Visibility == System.Windows.Visibility.Visible)
                    {
                        double grid_f1 = 0.5;
                        double grid_f2 = 0.5;
                        double grid_f3 = 0.25;
                        double grid_f4 = 0.25;
                        double grid_f5 = 0.25;
                        double grid_f6 = 0.25;

                        listView.Columns[0].Width = standard_width + 25;
                        listView.Columns[1].Width = left_grid_width * grid_f1 - 10;
                        listView.Columns[2].Width = left_grid_width * grid_f2 - 10;
                        listView.Columns[3].Width = right_grid_width * grid_f3 - 10;
                        listView.Columns[4].Width = right_grid_width * grid_f4 - 10;
                        listView.Columns[5].Width = right_grid_width * grid_f5 - 10;
                        listView.Columns[6].Width = right_grid_width * grid_f6 - 10;
                    }
                    else
                    {
                        double grid_f1 = 0.25;
                        double grid_f2 = 0.25;
                        double grid_f3 = 0.5;

                        listView.Columns[0].Width = standard_width + 25;
                        listView.Columns[7].Width = (overall_width - standard_width - 35) * grid_f1;
                        listView.Columns[8].Width = (overall_width - standard_width - 35) * grid_f2;
                        listView.Columns[9].Width = (overall_width - standard_width - 35) * grid_f3;
                        listView.Columns[9].SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Like the IO-Link grid but without the 27 to 73 split: with column 1 visible, columns 1
        /// to 4 each get a quarter of the width minus 55; otherwise columns 5 and 7 are fixed at 80
        /// and 105 and columns 6 and 8 split the width minus 240, 380 each for 1000.
        /// </summary>
        private void gridMTUPortList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DataGrid listView = sender as DataGrid;
            int standard_width = 20;

            if (listView != null)
            {
                try
                {
                    double overall_width = mainGrid.ColumnDefinitions[0].ActualWidth;
                    if (listView.Columns[1].Visibility == System.Windows.Visibility.Visible)
                    {
                        double grid_f1 = 0.25;
                        double grid_f2 = 0.25;
                        double grid_f3 = 0.25;
                        double grid_f4 = 0.25;

                        listView.Columns[0].Width = standard_width + 25;
                        listView.Columns[1].Width = (overall_width - standard_width - 35) * grid_f1;
                        listView.Columns[2].Width = (overall_width - standard_width - 35) * grid_f2;
                        listView.Columns[3].Width = (overall_width - standard_width - 35) * grid_f3;
                        listView.Columns[4].Width = (overall_width - standard_width - 35) * grid_f4;
                    }
                    else
                    {
                        double grid_f1 = 0.5;
                        double grid_f2 = 0.5;

                        listView.Columns[0].Width = standard_width + 25;
                        listView.Columns[5].Width = 80;
                        listView.Columns[7].Width = 105;
                        listView.Columns[6].Width = (overall_width - standard_width - 220) * grid_f1;
                        listView.Columns[8].Width = (overall_width - standard_width - 220) * grid_f2;
                    }
                }
                catch { }
            }
        }

        private void gridModuleList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DataGrid listView = sender as DataGrid;
            AP_Module_GridView_Resize_Columns(listView);
        }

        private void gridModuleList_Loaded(object sender, RoutedEventArgs e)
        {
            DataGrid listView = sender as DataGrid;
            AP_Module_GridView_Resize_Columns(listView);
        }

        /// <summary>
        /// Sizes the module grid from the first column of mainGrid: 25 for column 0, 27 percent of
        /// the width for columns 1 and 2, and 73 percent minus 25 for the rest, split by the
        /// weights of whichever column set is not collapsed.
        /// </summary>
        void AP_Module_GridView_Resize_Columns(DataGrid listView)
        {
            if (listView == null)
                return;

            try
            {
                int standard_width = 25;
                double overall_width = mainGrid.ColumnDefinitions[0].ActualWidth;
                double right_grid_width = 0.73 * overall_width - standard_width;
                double left_grid_width = 0.27 * overall_width;

                if (listView.Columns.Count >= 6 && listView.Columns[3].Visibility != System.Windows.Visibility.Collapsed)
                {
                    double grid_f1 = 0.18; double grid_f2 = 0.82;
                    double grid_f3 = 0.25; double grid_f4 = 0.25; double grid_f5 = 0.5;

                    listView.Columns[0].Width = standard_width;
                    listView.Columns[1].Width = left_grid_width * grid_f1;
                    listView.Columns[2].Width = left_grid_width * grid_f2;
                    listView.Columns[3].Width = right_grid_width * grid_f3;
                    listView.Columns[4].Width = right_grid_width * grid_f4;
                    listView.Columns[5].Width = right_grid_width * grid_f5;
                    listView.Columns[5].SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
                }
                // Both blocks can apply; the second runs after the first and overrides columns 1
                // and 2. For 1000 the left part is 270 and the right 705: columns 1 and 2 become
                // 48.6 and 221.4, then 54 and 216 when this block runs, and column 6 gets 91.65.
                if (listView.Columns.Count >= 11 && listView.Columns[6].Visibility != System.Windows.Visibility.Collapsed)
                {
                    double grid_f1 = 0.20; double grid_f2 = 0.80;
                    double grid_f3 = 0.13; double grid_f4 = 0.25; double grid_f5 = 0.12; double grid_f6 = 0.25; double grid_f7 = 0.25;

                    listView.Columns[0].Width = standard_width;
                    listView.Columns[1].Width = left_grid_width * grid_f1;
                    listView.Columns[2].Width = left_grid_width * grid_f2;
                    listView.Columns[6].Width = right_grid_width * grid_f3;
                    listView.Columns[7].Width = right_grid_width * grid_f4;
                    listView.Columns[8].Width = right_grid_width * grid_f5;
                    listView.Columns[9].Width = right_grid_width * grid_f6;
                    listView.Columns[10].Width = right_grid_width * grid_f7;
                }
            }
            catch { }
        }

        /// <summary>
        /// Scales each visible column by its weight divided by the sum of the visible weights, so
        /// the visible columns share the whole width. With only ID, Status and VC visible the sum
        /// is 0.53, and a 530 wide grid gives 90, 320 and 120.
        /// </summary>
        private void AP_Errors_Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DataGrid listView = sender as DataGrid;
            if (listView == null) return;

            try
            {
                // The grid's Width property is used, not ActualWidth.
                double overall_width = listView.Width;

                if (listView.Columns.Count >= 10)
                {
                    double[] div =
                    {
                        0.09,//ID
                        0.09,//System
                        0.09,//Type
                        0.32,//Status
                        0.12,//VC
                        0.28,//Modules
                        0.28,//Neighbor
                        0.28,//Hardware
                        0.28,//Firmware
                        0.22,//Potential
                    };

                    double width_compensation = 0;
                    for (int i = 0; i < div.Length; i++)
                    {
                        if (listView.Columns[i].Visibility == System.Windows.Visibility.Visible)
                        {
                            width_compensation += div[i];
                        }
                    }

                    for (int i = 0; i < Math.Min(div.Length, listView.Columns.Count); i++)
                    {
                        if (listView.Columns[i].Visibility == System.Windows.Visibility.Visible)
                        {
                            listView.Columns[i].Width = overall_width * div[i] / width_compensation;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Restores automatic scroll bars when the left Control key is released, undoing the lock
        /// set during Control zooming; releasing the right Control key does not restore them.
        /// </summary>
        private void listView_KeyUp(object sender, KeyEventArgs e)
        {
            ScrollViewer scroll_viewer = Help.GetChildOfType<ScrollViewer>(listView);
            if (e.Key == Key.LeftCtrl)
            {
                if (scroll_viewer != null)
                {
                    scroll_viewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    scroll_viewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                }
            }
        }

        /// <summary>
        /// Keyboard shortcuts for the module list, active only with an APNetworkViewModel as
        /// DataContext. The Modifiers test is exact, so Control together with Shift or Alt takes
        /// the first branch.
        /// </summary>
        private void listView_KeyDown(object sender, KeyEventArgs e)
        {
            var apnview = userCtrl.DataContext as APNetworkViewModel;
            if (apnview != null)
            {
                ScrollViewer scroll_viewer = Help.GetChildOfType<ScrollViewer>(listView);
                if (Keyboard.Modifiers != ModifierKeys.Control)
                {
                    if (e.Key == Key.Delete)
                    {
                        try
                        {
                            APModule actual_module = apnview.SelectedItem;
                            if (actual_module != null)
                            {
                                apnview.APList.Remove(actual_module);
                            }
                        }
                        catch { }
                    }
                    else if (e.Key == Key.Z)
                    {
                        if (scroll_viewer != null)
                        {
                            // Z sets the height to the visible area and queues DelayedZoomInto at
                            // Input priority, which is below Render, so it runs after layout for
                            // the new height instead of inside this key event.
                            apnview.SubSystemHeight = (int)scroll_viewer.ActualHeight;
                            Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(this.DelayedZoomInto));
                        }
                    }
                    else if (e.Key == Key.A)
                    {
                        if (scroll_viewer != null)
                        {
                            if ((bool?)grouping.IsChecked == false)
                            {
                                apnview.SubSystemHeight = (int)scroll_viewer.ActualHeight;
                            }
                            else
                            {
                                // A fits the list: ungrouped the height equals the visible area;
                                // grouped it is shared by APSubSystems + 1 bands minus 10, so 800
                                // with 3 subsystems gives 190.
                                apnview.SubSystemHeight = (int)(scroll_viewer.ActualHeight / (apnview.APSubSystems + 1)) - 10;
                            }
                        }
                    }
                }
                else
                {
                    if (e.Key == Key.OemPlus)
                    {
                        if (scroll_viewer != null)
                        {
                            scroll_viewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                            scroll_viewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                        }
                        // Each press changes the height by a two-hundredth of the first row's
                        // height, 4 for an 800 high row, never below 300; the compound assignment
                        // stores first and the clamp then overwrites it.
                        apnview.SubSystemHeight = Math.Max(300, apnview.SubSystemHeight += (int)(mainGrid.RowDefinitions[0].ActualHeight / 200));
                    }
                    else if (e.Key == Key.OemMinus)
                    {
                        if (scroll_viewer != null)
                        {
                            scroll_viewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                            scroll_viewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                        }
                        apnview.SubSystemHeight = Math.Max(300, apnview.SubSystemHeight -= (int)(mainGrid.RowDefinitions[0].ActualHeight / 200));
                    }
                    else if (e.Key == Key.C)
                    {
                        gridModuleList.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
                        var items = gridModuleList.SelectedItems;
                        if (items == null) return;

                        string result = "";

                        // The header places labels by index, so the columns read ID, Type, Code,
                        // ProductKey, HW, SerialNo, FW version, libAP; each module line comes from
                        // APModule.ToString, which has to follow the same layout for the columns
                        // to line up.
                        result = String.Format("{0,3} | {2,-33} | {1,5} | {3,-12} | {5,3} | {4,12} | {6,-35} | {7, -15}", "ID", "Code", "Type", "ProductKey", "SerialNo", "HW", "FW version", "libAP") + Environment.NewLine;

                        foreach (var item in items)
                        {
                            APModule module = item as APModule;
                            if (module != null)
                            {
                                result += module.ToString() + Environment.NewLine;
                            }
                        }

                        Clipboard.SetText(result);
                    }
                }
            }
        }

        /// <summary>
        /// Runs from the dispatcher after Z: focuses the selected item's container and scrolls it
        /// to the centre of the list.
        /// </summary>
        void DelayedZoomInto()
        {
            APModule module = listView.SelectedItem as APModule;
            if (module != null)
            {
                var container = listView.ItemContainerGenerator.ContainerFromItem(module) as ListViewItem;
                if (container != null && !container.IsFocused)
                    container.Focus();
                ItemsControlExtensions.ScrollToCenterOfView(listView, module);
            }
        }

        /// <summary>
        /// Handles Control-click on the current SelectedItem while several items are selected. It
        /// records the APIndex of every item whose IsSelected is set, clears IsSelected on the
        /// clicked module, and then sets IsSelected again on every item whose APIndex was recorded;
        /// matching is by APIndex, so items sharing an index are treated alike.
        /// </summary>
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (Keyboard.Modifiers == ModifierKeys.Control && listView.SelectedItems.Count > 1)
                {
                    APModule module = (APModule)((ListViewItem)sender).Content;
                    APModule actual_module = (APModule)listView.SelectedItem;

                    if (module == null || actual_module == null)
                        return;

                    if (module.APIndex == actual_module.APIndex)
                    {
                        List<ushort> selected_module = new List<ushort>();
                        foreach (APModule item in listView.Items)
                        {
                            if (item.IsSelected)
                            {
                                selected_module.Add(item.APIndex);
                            }
                        }

                        module.IsSelected = false;
                        foreach (APModule item in listView.Items)
                        {
                            if (selected_module.IndexOf(item.APIndex) > -1)
                            {
                                item.IsSelected = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Right-click toggles the add popup at the mouse position, setting Visibility together
        /// with IsOpen.
        /// </summary>
        private void ListViewItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            AddAPModules_Popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
            if (AddAPModules_Popup.IsOpen == false)
            {
                AddAPModules_Popup.Visibility = Visibility.Visible;
                AddAPModules_Popup.IsOpen = true;
            }
            else
            {
                AddAPModules_Popup.Visibility = Visibility.Hidden;
                AddAPModules_Popup.IsOpen = false;
            }
        }

        /// <summary>
        /// Starts the animation when it becomes visible and stops it when it is hidden.
        /// </summary>
        private void animation_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Animation animation = sender as Animation;
            if (animation != null)
            {
                if (animation.IsVisible != false)
                {
                    animation.Start();
                }
                else
                {
                    animation.Stop();
                }
            }
        }

        private void browserTopology_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // prevent css cash error
            if (browserTabTopologySvg != null)
            {
                if (browserTopology.Source.ToString() == "about:blank" || File.Exists(browserTopology.Source.ToString().Substring(7)))
                {
                    browserTopology.Navigate(new Uri(browserTopology.Tag.ToString()));
                }
            }
        }

        /// <summary>
        /// The three double-click handlers switch to a tab by its header text, stopping at the
        /// first match; nothing happens if no header matches.
        /// </summary>
        private void gridIOLPortList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                foreach (TabItem tabItem in APTabControl.Items)
                {
                    if (tabItem.Header.ToString() == "IO-Link")
                    {
                        this.APTabControl.SelectedItem = tabItem;
                        break;
                    }
                }
            }
            catch { }
        }

        private void gridMTUPortList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                foreach (TabItem tabItem in APTabControl.Items)
                {
                    if (tabItem.Header.ToString() == "IO-Link MTU")
                    {
                        this.APTabControl.SelectedItem = tabItem;
                        break;
                    }
                }
            }
            catch { }
        }

        private void gridModuleList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                foreach (TabItem tabItem in APTabControl.Items)
                {
                    if (tabItem.Header.ToString() == "AP Info")
                    {
                        APTabControl.SelectedItem = tabItem;
                        break;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Clears the selection of the comparison grid.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (gridModuleListCompare != null)
            {
                gridModuleListCompare.SelectedItem = null;
            }
        }

        /// <summary>
        /// Redraws the overlay after a size change, since port positions move with the layout; with
        /// grouping off it also fits SubSystemHeight to the visible height of the list.
        /// </summary>
        private void listView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                ListView view = sender as ListView;
                if (view == null) return;

                // the actual appview is stored in DataContext of the ListView, always present
                APNetworkViewModel model = view.DataContext as APNetworkViewModel;

                // delete previous result from canvas
                for (int i = testGrid.Children.Count - 1; i >= 0; i--)
                {
                    UIElement uie = testGrid.Children[i];
                    if (uie is Line || uie is Path)
                    {
                        testGrid.Children.Remove(uie);
                    }
                }

                // check which info is visible
                bool mankaIDvisible = false;
                List<Tuple<Point, Point>> marked_areas = new List<Tuple<Point, Point>>();
                List<Path> neigh_ports = null;
                List<Path> hl = null;
                if (model != null && model.MankaIdsVisible)
                {
                    mankaIDvisible = true;
                }

                if ((bool?)showneighbors.IsChecked == true)
                {
                    // calculate port position of selected module
                    neigh_ports = CalculatePorts(view, ref marked_areas, mankaIDvisible);
                    hl = CalculateNeighbors(view, ref marked_areas);
                }
                else if (mankaIDvisible)
                {
                    // calculate port position of selected module
                    neigh_ports = CalculatePorts(view, ref marked_areas, mankaIDvisible);
                }

                if (hl != null)
                {
                    foreach (var path in hl)
                    {
                        testGrid.Children.Add(path);
                    }
                }

                // draw ports
                if (neigh_ports != null)
                {
                    foreach (Path path in neigh_ports)
                    {
                        if (path != null)
                            testGrid.Children.Add(path);
                    }
                }

                // Grouped views keep their current SubSystemHeight.
                if ((bool?)grouping.IsChecked == false)
                {
                    var scroll_viewer = Help.GetChildOfType<ScrollViewer>(view);
                    if (scroll_viewer != null)
                    {
                        if (model != null)
                        {
                            model.SubSystemHeight = (int)scroll_viewer.ActualHeight;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Turns grouping on: orders subsystems if the model is not yet ordered, groups
        /// GroupedAPItems by APSubSystem and sorts it by APSubSystem then ListIndex, then queues
        /// the offset step.
        /// </summary>
        private void grouping_Checked(object sender, RoutedEventArgs e)
        {
            var ap_network_model = userCtrl.DataContext as APNetworkViewModel;
            try
            {
                if (ap_network_model != null)
                {
                    if (!ap_network_model.SubSystemOrdered)
                    {
                        ap_network_model.OrderSubSystem();
                    }

                    CollectionViewSource viewSource = userCtrl.Resources["GroupedAPItems"] as CollectionViewSource;
                    if (viewSource != null)
                    {
                        viewSource.GroupDescriptions.Clear();
                        viewSource.GroupDescriptions.Add(new PropertyGroupDescription("APSubSystem"));
                        viewSource.SortDescriptions.Clear();
                        viewSource.SortDescriptions.Add(new System.ComponentModel.SortDescription("APSubSystem", System.ComponentModel.ListSortDirection.Ascending));
                        viewSource.SortDescriptions.Add(new System.ComponentModel.SortDescription("ListIndex", System.ComponentModel.ListSortDirection.Ascending));
                    }
                    // Input priority lets the regrouped layout settle before offsets are computed
                    // from mainGrid's width.
                    Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(this.DelayGroupingOffsetAction));
                }
            }
            catch { }
        }

        /// <summary>
        /// Walks APList in order and gives the first module of each new subsystem an offset of
        /// (int)(width / 30) per subsystem number; width 1500 gives 50, so subsystem 3 gets 150.
        /// actSub starts at 0, so modules of subsystem 0 are not touched, and a subsystem that
        /// reappears later in the list gets set again on its first module there.
        /// </summary>
        private void DelayGroupingOffsetAction()
        {
            int actSub = 0;
            var ap_network_model = userCtrl.DataContext as APNetworkViewModel;
            if (ap_network_model != null)
            {
                foreach (APModule ap in ap_network_model.APList)
                {
                    if (ap.APSubSystem != actSub)
                    {
                        actSub = ap.APSubSystem;
                        ap.SubSystemOffset = ((int)(mainGrid.ActualWidth / 30)) * ap.APSubSystem;
                    }
                }
            }
        }

        /// <summary>
        /// Turns grouping off by clearing sorting and grouping on ConstAPSubSystem, then fits the
        /// height to the list's visible area.
        /// </summary>
        private void grouping_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                CollectionViewSource viewSource = userCtrl.Resources["GroupedAPItems"] as CollectionViewSource;
                if (viewSource != null)
                {
                    viewSource.SortDescriptions.Clear();
                    viewSource.GroupDescriptions.Clear();
                    viewSource.GroupDescriptions.Add(new PropertyGroupDescription("ConstAPSubSystem"));
                }


                var scroll_viewer = Help.GetChildOfType<ScrollViewer>(listView);
                if (scroll_viewer != null)
                {
                    var apnview = userCtrl.DataContext as APNetworkViewModel;
                    if (apnview != null)
                    {
                        apnview.SubSystemHeight = (int)scroll_viewer.ActualHeight;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Redraws the overlay for the current state of the neighbor checkbox; when it is unchecked
        /// only the PU ID markers are drawn, and only when they are enabled on the model.
        /// </summary>
        private void showneighbors_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (listView == null)
                    return;

                // delete previous result from canvas
                for (int i = testGrid.Children.Count - 1; i >= 0; i--)
                {
                    UIElement uie = testGrid.Children[i];
                    if (uie is Line || uie is Path)
                    {
                        testGrid.Children.Remove(uie);
                    }
                }

                // the actual appview is stored in DataContext of the ListView, always present
                APNetworkViewModel model = listView.DataContext as APNetworkViewModel;

                // check which info is visible
                bool mankaIDvisible = false;
                List<Tuple<Point, Point>> marked_areas = new List<Tuple<Point, Point>>();
                List<Path> neigh_ports = null;
                List<Path> hl = null;
                if (model != null && model.MankaIdsVisible)
                {
                    mankaIDvisible = true;
                }
                if ((bool?)showneighbors.IsChecked == true)
                {
                    // calculate port position of selected module
                    neigh_ports = CalculatePorts(listView, ref marked_areas, mankaIDvisible);
                    hl = CalculateNeighbors(listView, ref marked_areas);
                }
                else if (mankaIDvisible)
                {
                    // calculate port position of selected module
                    neigh_ports = CalculatePorts(listView, ref marked_areas, mankaIDvisible);
                }

                if (hl != null)
                {
                    foreach (var path in hl)
                    {
                        testGrid.Children.Add(path);
                    }
                }

                // draw ports
                if (neigh_ports != null)
                {
                    foreach (Path path in neigh_ports)
                    {
                        if (path != null)
                            testGrid.Children.Add(path);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Redraws on every scroll change, because markers and lines are placed at fixed mainGrid
        /// coordinates and do not move with the list contents.
        /// </summary>
        private void listView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                if (listView == null)
                    return;

                // delete previous result from canvas
                for (int i = testGrid.Children.Count - 1; i >= 0; i--)
                {
                    UIElement uie = testGrid.Children[i];
                    if (uie is Line || uie is Path)
                    {
                        testGrid.Children.Remove(uie);
                    }
                }

                // the actual appview is stored in DataContext of the ListView, always present
                APNetworkViewModel model = listView.DataContext as APNetworkViewModel;

                // check which info is visible
                bool mankaIDvisible = false;
                List<Tuple<Point, Point>> marked_areas = new List<Tuple<Point, Point>>();
                List<Path> neigh_ports = null;
                List<Path> hl = null;
                if (model != null && model.MankaIdsVisible)
                {
                    mankaIDvisible = true;
                }

                if ((bool?)showneighbors.IsChecked == true)
                {
                    // calculate port position of selected module
                    neigh_ports = CalculatePorts(listView, ref marked_areas, mankaIDvisible);
                    hl = CalculateNeighbors(listView, ref marked_areas);
                }
                else if (mankaIDvisible)
                {
                    // calculate port position of selected module
                    neigh_ports = CalculatePorts(listView, ref marked_areas, mankaIDvisible);
                }

                if (hl != null)
                {
                    foreach (var path in hl)
                    {
                        testGrid.Children.Add(path);
                    }
                }

                // draw ports
                if (neigh_ports != null)
                {
                    foreach (Path path in neigh_ports)
                    {
                        if (path != null)
                            testGrid.Children.Add(path);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Opens the topology SVG from the AP_Tool folder under the temporary path with its
        /// associated program, if it exists; InstanceNumber 7 gives ap_topology_007.svg.
        /// </summary>
        private void browserTabTopologySvg_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            APNetworkViewModel ap_network_model = userCtrl.DataContext as APNetworkViewModel;
            if (ap_network_model != null)
            {
                if (File.Exists(System.IO.Path.GetTempPath() + "AP_Tool\\" + String.Format("ap_topology_{0:D3}.svg", ap_network_model.InstanceNumber)))
                {
                    System.Diagnostics.Process p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
                    {
                        FileName = System.IO.Path.GetTempPath() + "AP_Tool\\" + String.Format("ap_topology_{0:D3}.svg", ap_network_model.InstanceNumber),
                        UseShellExecute = true
                    });
                }
            }
        }

        /// <summary>
        /// Sizes seven columns from the width of the parent ScrollViewer less a vertical scroll
        /// bar; the fractions add up to 0.99, and 1000 gives 70 for the first and 340 for the last.
        /// A parent that is not a ScrollViewer throws and is ignored.
        /// </summary>
        private void Grid_SizeChangedPopup(object sender, SizeChangedEventArgs e)
        {
            DataGrid listView = sender as DataGrid;
            if (listView == null) return;

            try
            {
                double overall_width = (((FrameworkElement)listView.Parent as ScrollViewer).ActualWidth - SystemParameters.VerticalScrollBarWidth);

                double grid_f1 = 0.07;
                double grid_f2 = 0.18;
                double grid_f3 = 0.09;
                double grid_f4 = 0.13;
                double grid_f5 = 0.08;
                double grid_f6 = 0.10;
                double grid_f7 = 0.34;

                listView.Columns[0].Width = overall_width * grid_f1;
                listView.Columns[1].Width = overall_width * grid_f2;
                listView.Columns[2].Width = overall_width * grid_f3;
                listView.Columns[3].Width = overall_width * grid_f4;
                listView.Columns[4].Width = overall_width * grid_f5;
                listView.Columns[5].Width = overall_width * grid_f6;
                listView.Columns[6].Width = overall_width * grid_f7;
            }
            catch (Exception)
            {

            }
        }

        private void CustomDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
        }

        private void CustomDataGrid_Sorted(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the current page in the default browser when its URI contains http, which also
        /// covers https; a null Source throws and is ignored.
        /// </summary>
        private void browserDebugTab_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // only open external web browser for hyperlinks
                if (browser.Source.AbsoluteUri.ToLower().Contains("http"))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(browser.Source.AbsoluteUri) { UseShellExecute = true });
                }
            }
            catch { }
        }

        /// <summary>
        /// When a new model arrives, the Debug (html) tab is left for AP Info and SubSystemHeight
        /// is fitted to the visible list height.
        /// </summary>
        private void listView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var apnview = userCtrl.DataContext as APNetworkViewModel;
            if (apnview != null)
            {
                try
                {
                    var ti = APTabControl.SelectedItem as TabItem;
                    if (ti != null && ((TabItem)ti).Header.ToString() == "Debug (html)")
                    {
                        foreach (TabItem tabItem in APTabControl.Items)
                        {
                            if (tabItem.Header.ToString() == "AP Info")
                            {
                                this.APTabControl.SelectedItem = tabItem;
                                break;
                            }
                        }
                    }

                    var scroll_viewer = Help.GetChildOfType<ScrollViewer>(listView);
                    if (scroll_viewer != null)
                    {
                        apnview.SubSystemHeight = (int)scroll_viewer.ActualHeight;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Opens an http URL built from GDIP's IpAddress with the shell; any failure is ignored.
        /// </summary>
        private void goldenDeviceTab_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://" + GDIP.IpAddress.ToString() + "/cgi-bin/debug") { UseShellExecute = true });
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds the module list from the model's configurator code. It builds the catalogue if
        /// needed, clears APList, fills IdentCode on catalogue entries once from the embedded JSON
        /// device descriptions, decodes the code, and adds one module per decoded entry whose ident
        /// code is found. Anything that throws ends the import silently, keeping the modules added
        /// so far.
        /// </summary>
        private void MenuItem_ConfiguratorCode(object sender, RoutedEventArgs e)
        {
            try
            {
                var apnview = userCtrl.DataContext as APNetworkViewModel;
                if (apnview != null)
                {
                    if (aPModuleIds == null)
                    {
                        // Without a ParentModel the catalogue is built without additional configuration.
                        aPModuleIds = new ObservableCollection<APModuleId>(new APModuleIds(apnview.ParentModel != null ? apnview.ParentModel.AdditionalModuleConfiguration : null).AP_Modules);
                        if (apnview.ParentModel != null && apnview.ParentModel.AdditionalModuleConfiguration != null && apnview.ParentModel.AdditionalModuleConfiguration.AdditionalModulesV1 != null)
                        {
                            foreach (var am in apnview.ParentModel.AdditionalModuleConfiguration.AdditionalModulesV1)
                            {
                                aPModuleIds.Add(new APModuleId(am.ModuleCode, am.Type, am.Name, am.SystemType));
                            }
                        }

                        var collectionView = new ListCollectionView(aPModuleIds);
                        collectionView.GroupDescriptions.Add(new PropertyGroupDescription("System"));
                        APModules.ItemsSource = collectionView;
                    }
                    // APList is cleared before decoding, so a code that fails to decode leaves the
                    // list empty.
                    apnview.APList.Clear();

                    // update ident code from offline solution database
                    if (ident_codes_loaded == false)
                    {
                        // Each catalogue Type is looked up as an embedded resource whose name ends
                        // with the Type plus .json; the first such name is used, and entries
                        // without a resource keep their IdentCode.
                        Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                        foreach (var item in aPModuleIds)
                        {
                            Json_Handling.APDD_Handler dd_handler = new Json_Handling.APDD_Handler(false);
                            Json_Handling.APDD aPDevice = null;
                            string fileName = item.Type + ".json";
                            string[] resourceNames = assembly.GetManifestResourceNames();
                            if ((resourceNames == null) || (resourceNames.Count() == 0))
                                continue;

                            string resourceName = resourceNames.FirstOrDefault(str => str.EndsWith(fileName));
                            if (resourceName == null)
                                continue;

                            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                string result = reader.ReadToEnd();

                                string version = "";
                                // ReadAPDDString fills aPDevice through the ref parameter; the
                                // variant whose ModuleCode equals the catalogue Code supplies the
                                // ConfiguratorCode stored as IdentCode.
                                dd_handler.ReadAPDDString(result, ref aPDevice, ref version);

                                if (aPDevice == null || aPDevice.basic == null)
                                    continue;

                                Json_Handling.APDD_Basic.VariantList varl = aPDevice.basic.Variants.VariantList.Where(v => v.VariantIdentification.ModuleCode == item.Code).FirstOrDefault();
                                if (varl == null)
                                    continue;

                                item.IdentCode = varl.VariantIdentification.ConfiguratorCode;
                            }
                        }
                        // Set even when no resource matched, so the scan happens once per view
                        // instance.
                        ident_codes_loaded = true;
                    }

                    // decode configurator code
                    ConfiguratorCode_Handling.ConfiguratorSystem configuratorSystem = null;
                    int res = new ConfiguratorCode_Handling.ConfiguratorHandling().DecryptConfiguratorCode(apnview.ConfiguratorCode, out configuratorSystem);
                    // Only a result of 0 adds modules; other results leave APList empty.
                    if (res == 0)
                    {
                        foreach (var mod in configuratorSystem.modules)
                        {
                            // Entries without an IdentCode are skipped before comparing with the
                            // decoded module's ident code.
                            var idents = aPModuleIds.Where(z => z.IdentCode != null && z.IdentCode.Equals(mod.IdentCode));
                            if (idents != null && idents.Any())
                            {
                                // One ident code can belong to several catalogue entries. The
                                // system type of the code picks "AP-I" for AP_I or "AP-A" for
                                // AP_A, and a module with no entry for that system is
                                // skipped.
                                if (idents.Count() > 1)
                                {
                                    string sys_text = "Undefined";
                                    switch (configuratorSystem.type)
                                    {
                                        case ConfiguratorCode_Handling.ConfiguratorSystemType.AP_I:
                                            sys_text = "AP-I";
                                            break;
                                        case ConfiguratorCode_Handling.ConfiguratorSystemType.AP_A:
                                            sys_text = "AP-A";
                                            break;
                                        default:
                                            break;
                                    }
                                    var identsys = idents.FirstOrDefault(y => y.System.Equals(sys_text));
                                    if (identsys != null)
                                        apnview.AddAPModule(identsys.Code, configuratorSystem.type == ConfiguratorCode_Handling.ConfiguratorSystemType.AP_A ? mod.Id + 1 : mod.Id, null, APPort.OUT, false, false, 0);
                                }
                                else
                                {
                                    // With a single match the entry is used whatever its system.
                                    // For AP_A codes the index is the decoded Id plus one, so Id 0
                                    // becomes 1, while AP_I uses the Id as is; modules are added
                                    // with no predecessor, the OUT port, neither virtual nor
                                    // optional, and 0 as the last argument.
                                    apnview.AddAPModule(idents.First().Code, configuratorSystem.type == ConfiguratorCode_Handling.ConfiguratorSystemType.AP_A ? mod.Id + 1 : mod.Id, null, APPort.OUT, false, false, 0);
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Prepares and opens the add popup: suggests the next APIndex, fills the port list for the
        /// selection with OUT preferred, builds the catalogue if needed, and for an empty module
        /// list installs a port predicate that accepts every entry.
        /// </summary>
        private void MenuItem_Add(object sender, RoutedEventArgs e)
        {
            var apnview = userCtrl.DataContext as APNetworkViewModel;
            if (apnview != null)
            {
                if (apnview.SelectedItem == null)
                {
                    ModuleAddAPIndex.Text = "1";
                }
                else
                {
                    ModuleAddAPIndex.Text = (apnview.SelectedItem.APIndex + 1).ToString();
                }
                ModuleAddPort.Items.Clear();
                if (apnview.SelectedItem != null)
                {
                    string pn1 = String.Format("IN ({0})", apnview.SelectedItem.APPortName[(int)APPort.IN]);
                    string pn3 = String.Format("OUT ({0})", apnview.SelectedItem.APPortName[(int)APPort.OUT]);
                    string pn2 = String.Format("T ({0})", apnview.SelectedItem.APPortName[(int)APPort.T]);

                    if (apnview.SelectedItem.APPortAvailability[(int)APPort.IN])
                    {
                        ModuleAddPort.Items.Add(pn1);
                    }
                    if (apnview.SelectedItem.APPortAvailability[(int)APPort.OUT])
                    {
                        ModuleAddPort.Items.Add(pn3);
                    }
                    if (apnview.SelectedItem.APPortAvailability[(int)APPort.T])
                    {
                        ModuleAddPort.Items.Add(pn2);
                    }

                    // default focus on out port
                    ModuleAddPort.SelectedIndex = -1;
                    for (int i = 0; i < ModuleAddPort.Items.Count; i++)
                    {
                        if (ModuleAddPort.Items[i].ToString().StartsWith("OUT", StringComparison.OrdinalIgnoreCase))
                        {
                            ModuleAddPort.SelectedIndex = i;
                        }
                    }
                    if (ModuleAddPort.Items.Count > 0)
                    {
                        ModuleAddPort.SelectedIndex = Math.Max(ModuleAddPort.SelectedIndex, 0);
                    }
                }

                if (aPModuleIds == null)
                {
                    // This path passes null to APModuleIds and appends the additional modules
                    // afterwards.
                    aPModuleIds = new ObservableCollection<APModuleId>(new APModuleIds(null).AP_Modules);
                    if (apnview.ParentModel != null && apnview.ParentModel.AdditionalModuleConfiguration != null && apnview.ParentModel.AdditionalModuleConfiguration.AdditionalModulesV1 != null)
                    {
                        foreach (var am in apnview.ParentModel.AdditionalModuleConfiguration.AdditionalModulesV1)
                        {
                            aPModuleIds.Add(new APModuleId(am.ModuleCode, am.Type, am.Name, am.SystemType));
                        }
                    }
                    var collectionView = new ListCollectionView(aPModuleIds);
                    collectionView.GroupDescriptions.Add(new PropertyGroupDescription("System"));
                    APModules.ItemsSource = collectionView;
                }
                else if (apnview.APList == null || apnview.APList.Count() == 0)
                {
                    // when new modules are added undo filtering
                    var collectionView = APModules.ItemsSource as ListCollectionView;
                    if (collectionView != null)
                    {
                        // The pass-through predicate also sets PortDirection to ALL, so the
                        // compatibility test in the selection handlers, which compares against IN
                        // or OUT, no longer matches and a new port filter is built on the next
                        // selection.
                        this.filter_port = new Predicate<object>(o => {
                            this.actualModuleAddFilter.PortDirection = "ALL";
                            return true;
                        });

                        groupModuleAddFilter.AddFilter(this.filter_port);
                        collectionView.Filter = groupModuleAddFilter.Filter;
                    }
                }

                AddAPModules_Popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
                // Placement Mouse opens the popup at the pointer position.
                AddAPModules_Popup.IsOpen = true;
            }
        }

        /// <summary>
        /// Removes the selected module when invoked from a menu item.
        /// </summary>
        private void MenuItem_Delete(object sender, RoutedEventArgs e)
        {
            var apnview = userCtrl.DataContext as APNetworkViewModel;
            if (apnview != null)
            {
                try
                {
                    if (sender is MenuItem)
                    {
                        APModule actual_module = apnview.SelectedItem;
                        if (actual_module != null)
                        {
                            apnview.APList.Remove(actual_module);
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Adds the catalogue entry double-clicked in the popup next to the selected module. The
        /// popup closes unless offline_configuration_open is checked, in which case the index and
        /// port list are refreshed for the new selection so further modules can be added one after
        /// another.
        /// </summary>
        private void AddAPModules_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var apnview = userCtrl.DataContext as APNetworkViewModel;
            if (apnview != null)
            {
                APModule last_module = null;
                if (offline_configuration_open.IsChecked.Value == false)
                {
                    AddAPModules_Popup.IsOpen = false;
                }
                APModuleId device = APModules.SelectedItem as APModuleId;

                if (device != null)
                {
                    // 511 is used when the index box does not hold an integer.
                    int index = 511;
                    try
                    {
                        index = Int32.Parse(ModuleAddAPIndex.Text);
                    }
                    catch { }
                    // The port comes from the selected entry's prefix, matched without regard to
                    // case; with nothing selected OUT is used.
                    APPort add_port = APPort.OUT;
                    if (ModuleAddPort.SelectedItem != null)
                    {
                        if (ModuleAddPort.SelectedItem.ToString().StartsWith("in", StringComparison.OrdinalIgnoreCase))
                        {
                            add_port = APPort.IN;
                        }
                        else if (ModuleAddPort.SelectedItem.ToString().StartsWith("out", StringComparison.OrdinalIgnoreCase))
                        {
                            add_port = APPort.OUT;
                        }
                        else if (ModuleAddPort.SelectedItem.ToString().StartsWith("t", StringComparison.OrdinalIgnoreCase))
                        {
                            add_port = APPort.T;
                        }
                    }

                    Point new_module_pos = new Point(0, 0);
                    try
                    {
                        // Container and module are read before the selection is cleared, since
                        // clearing it resets SelectedIndex to -1.
                        var container = listView.ItemContainerGenerator.ContainerFromIndex(listView.SelectedIndex) as ListViewItem;
                        last_module = listView.SelectedItem as APModule;

                        listView.SelectedItem = null;

                        var img = FindDescendant(container, "module_image") as Image;
                        if (img != null && last_module != null)
                        {
                            // The X of the chosen port of the previous module, in mainGrid
                            // coordinates, becomes the last argument of AddAPModule; without an
                            // image or module it stays 0.
                            new_module_pos = img.TranslatePoint(new Point(img.DesiredSize.Width * last_module.ImagePortOffset[(int)add_port, 0], img.DesiredSize.Height * last_module.ImagePortOffset[(int)add_port, 1]), mainGrid);
                        }
                    }
                    catch { }

                    apnview.AddAPModule(device.Code, index, last_module, add_port, (bool)ModuleAddVirtual.IsChecked, (bool)ModuleAddOptional.IsChecked, (int)new_module_pos.X);

                    if (offline_configuration_open.IsChecked.Value)
                    {
                        if (apnview.SelectedItem == null)
                        {
                            ModuleAddAPIndex.Text = "1";
                        }
                        else
                        {
                            ModuleAddAPIndex.Text = (apnview.SelectedItem.APIndex + 1).ToString();
                        }
                        ModuleAddPort.Items.Clear();
                        if (apnview.SelectedItem != null)
                        {
                            string pn1 = String.Format("IN ({0})", apnview.SelectedItem.APPortName[(int)APPort.IN]);
                            string pn3 = String.Format("OUT ({0})", apnview.SelectedItem.APPortName[(int)APPort.OUT]);
                            string pn2 = String.Format("T ({0})", apnview.SelectedItem.APPortName[(int)APPort.T]);

                            if (apnview.SelectedItem.APPortAvailability[(int)APPort.IN])
                            {
                                ModuleAddPort.Items.Add(pn1);
                            }
                            if (apnview.SelectedItem.APPortAvailability[(int)APPort.OUT])
                            {
                                ModuleAddPort.Items.Add(pn3);
                            }
                            if (apnview.SelectedItem.APPortAvailability[(int)APPort.T])
                            {
                                ModuleAddPort.Items.Add(pn2);
                            }

                            // default focus on out port
                            ModuleAddPort.SelectedIndex = -1;
                            for (int i = 0; i < ModuleAddPort.Items.Count; i++)
                            {
                                if (ModuleAddPort.Items[i].ToString().StartsWith("OUT", StringComparison.OrdinalIgnoreCase))
                                {
                                    ModuleAddPort.SelectedIndex = i;
                                }
                            }
                            if (ModuleAddPort.Items.Count > 0)
                            {
                                ModuleAddPort.SelectedIndex = Math.Max(ModuleAddPort.SelectedIndex, 0);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as the double-click path, except that the predecessor is taken from the view model,
        /// the list selection is kept, and no position is passed.
        /// </summary>
        private void AddAPModules_Button_Click(object sender, RoutedEventArgs e)
        {
            var apnview = userCtrl.DataContext as APNetworkViewModel;
            if (apnview != null)
            {
                if (offline_configuration_open.IsChecked.Value == false)
                {
                    AddAPModules_Popup.IsOpen = false;
                }
                APModuleId device = APModules.SelectedItem as APModuleId;

                if (device != null)
                {
                    int index = 511;
                    try
                    {
                        index = Int32.Parse(ModuleAddAPIndex.Text);
                    }
                    catch { }
                    APPort add_port = APPort.OUT;
                    if (ModuleAddPort != null && ModuleAddPort.SelectedItem != null)
                    {
                        if (ModuleAddPort.SelectedItem != null)
                        {
                            if (ModuleAddPort.SelectedItem.ToString().StartsWith("in", StringComparison.OrdinalIgnoreCase))
                            {
                                add_port = APPort.IN;
                            }
                            else if (ModuleAddPort.SelectedItem.ToString().StartsWith("out", StringComparison.OrdinalIgnoreCase))
                            {
                                add_port = APPort.OUT;
                            }
                            else if (ModuleAddPort.SelectedItem.ToString().StartsWith("t", StringComparison.OrdinalIgnoreCase))
                            {
                                add_port = APPort.T;
                            }
                        }
                    }
                    apnview.AddAPModule(device.Code, index, apnview.SelectedItem, add_port, (bool)ModuleAddVirtual.IsChecked, (bool)ModuleAddOptional.IsChecked);

                    if (offline_configuration_open.IsChecked.Value)
                    {
                        if (apnview.SelectedItem == null)
                        {
                            ModuleAddAPIndex.Text = "1";
                        }
                        else
                        {
                            ModuleAddAPIndex.Text = (apnview.SelectedItem.APIndex + 1).ToString();
                        }
                        ModuleAddPort.Items.Clear();
                        if (apnview.SelectedItem != null)
                        {
                            string pn1 = String.Format("IN ({0})", apnview.SelectedItem.APPortName[(int)APPort.IN]);
                            string pn3 = String.Format("OUT ({0})", apnview.SelectedItem.APPortName[(int)APPort.OUT]);
                            string pn2 = String.Format("T ({0})", apnview.SelectedItem.APPortName[(int)APPort.T]);

                            if (apnview.SelectedItem.APPortAvailability[(int)APPort.IN])
                            {
                                ModuleAddPort.Items.Add(pn1);
                            }
                            if (apnview.SelectedItem.APPortAvailability[(int)APPort.OUT])
                            {
                                ModuleAddPort.Items.Add(pn3);
                            }
                            if (apnview.SelectedItem.APPortAvailability[(int)APPort.T])
                            {
                                ModuleAddPort.Items.Add(pn2);
                            }

                            // default focus on out port
                            ModuleAddPort.SelectedIndex = -1;
                            for (int i = 0; i < ModuleAddPort.Items.Count; i++)
                            {
                                if (ModuleAddPort.Items[i].ToString().StartsWith("OUT", StringComparison.OrdinalIgnoreCase))
                                {
                                    ModuleAddPort.SelectedIndex = i;
                                }
                            }
                            if (ModuleAddPort.Items.Count > 0)
                            {
                                ModuleAddPort.SelectedIndex = Math.Max(ModuleAddPort.SelectedIndex, 0);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the port combo box changes: suggests an APIndex for the chosen port and
        /// rebuilds the catalogue filter when the current one does not describe that port. Without
        /// a chosen port or selected module the port filter is removed so the full catalogue shows.
        /// </summary>
        private void AddAPModules_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var ap_network_model = userCtrl.DataContext as APNetworkViewModel;
            if (ap_network_model != null)
            {
                ComboBox port = (sender as ComboBox);
                APModule last_module = null;

                var collectionView = APModules.ItemsSource as ListCollectionView;
                if (collectionView == null)
                    return;

                if (ModuleAddPort.SelectedItem == null || ap_network_model.SelectedItem == null)
                {
                    groupModuleAddFilter.RemoveFilter(this.filter_port);
                    collectionView.Filter = groupModuleAddFilter.Filter;
                    return;
                }

                if (port != null && port.SelectedItem != null)
                {
                    if (port.SelectedItem.ToString().StartsWith("in", StringComparison.OrdinalIgnoreCase))
                    {
                        // An IN port suggests the selected module's own index, an OUT port the
                        // next one.
                        ModuleAddAPIndex.Text = ap_network_model.SelectedItem.APIndex.ToString();
                    }
                    else if (port.SelectedItem.ToString().StartsWith("out", StringComparison.OrdinalIgnoreCase))
                    {
                        ModuleAddAPIndex.Text = (ap_network_model.SelectedItem.APIndex + 1).ToString();

                    }
                    else if (port.SelectedItem.ToString().StartsWith("t", StringComparison.OrdinalIgnoreCase))
                    {
                        // For T the index of the module already on neighbor slot 2 is used;
                        // otherwise CalculateKokaAddressForTPort plus one, and a failure there
                        // leaves the box unchanged.
                        last_module = ap_network_model.APList.Where(q => q.APIndex == ap_network_model.SelectedItem.Neighbors[2]).FirstOrDefault();
                        if (last_module != null)
                        {
                            ModuleAddAPIndex.Text = last_module.APIndex.ToString();
                        }
                        else
                        {
                            string status = "";
                            try
                            {
                                ModuleAddAPIndex.Text = (APHelpers.CalculateKokaAddressForTPort(ap_network_model.APList.ToList(), ap_network_model.SelectedItem, out status) + 1).ToString();
                            }
                            catch { }
                        }
                    }
                    try
                    {
                        bool incompatible_port = true;
                        if (ModuleAddPort.SelectedItem.ToString().StartsWith("IN", StringComparison.OrdinalIgnoreCase) &&
                            actualModuleAddFilter.PortDirection.Equals(APPort.IN.ToString()) &&
                            actualModuleAddFilter.FieldbusType.Equals(ap_network_model.SelectedItem.APPortFieldbusType[(int)APPort.IN]) && APHelpers.CheckCompatibleConnectorType(actualModuleAddFilter.ConnectorType, ap_network_model.SelectedItem.APPortConnectorType[(int)APPort.IN]) == true)
                        {
                            incompatible_port = false;
                        }
                        // output selected -> new input or t ports
                        else if (ModuleAddPort.SelectedItem.ToString().StartsWith("OUT", StringComparison.OrdinalIgnoreCase) &&
                            actualModuleAddFilter.PortDirection.Equals(APPort.OUT.ToString()) &&
                            actualModuleAddFilter.FieldbusType.Equals(ap_network_model.SelectedItem.APPortFieldbusType[(int)APPort.OUT]) && APHelpers.CheckCompatibleConnectorType(actualModuleAddFilter.ConnectorType, ap_network_model.SelectedItem.APPortConnectorType[(int)APPort.OUT]) == true)
                        {
                            incompatible_port = false;
                        }
                        // output selected -> new input or t ports
                        else if (ModuleAddPort.SelectedItem.ToString().StartsWith("T", StringComparison.OrdinalIgnoreCase) &&
                            actualModuleAddFilter.PortDirection.Equals(APPort.OUT.ToString()) &&
                            actualModuleAddFilter.FieldbusType.Equals(ap_network_model.SelectedItem.APPortFieldbusType[(int)APPort.T]) && APHelpers.CheckCompatibleConnectorType(actualModuleAddFilter.ConnectorType, ap_network_model.SelectedItem.APPortConnectorType[(int)APPort.T]) == true)
                        {
                            incompatible_port = false;
                        }
                        if (incompatible_port == true)
                        {
                            {
                                this.filter_port = new Predicate<object>(o =>
                                {
                                    var apmodule = o as APModuleId;

                                    // This predicate checks for null selections on each call;
                                    // without them it falls back to the OUT direction and leaves
                                    // the fieldbus and connector type as they were.
                                    if (ModuleAddPort.SelectedItem != null && ap_network_model.SelectedItem != null && ModuleAddPort.SelectedItem.ToString().StartsWith("IN", StringComparison.OrdinalIgnoreCase))
                                    {
                                        actualModuleAddFilter.PortDirection = APPort.IN.ToString();
                                        actualModuleAddFilter.FieldbusType = ap_network_model.SelectedItem.APPortFieldbusType[(int)APPort.IN];
                                        actualModuleAddFilter.ConnectorType = ap_network_model.SelectedItem.APPortConnectorType[(int)APPort.IN];
                                        return (apmodule.APPortAvailability[(int)APPort.OUT].Equals(true) && apmodule.APPortFieldbusType[(int)APPort.OUT].Equals(actualModuleAddFilter.FieldbusType) && APHelpers.CheckCompatibleConnectorType(apmodule.APPortConnectorType[(int)APPort.OUT], actualModuleAddFilter.ConnectorType)) || (apmodule.APPortAvailability[(int)APPort.T].Equals(true) && apmodule.APPortFieldbusType[(int)APPort.T].Equals(actualModuleAddFilter.FieldbusType) && APHelpers.CheckCompatibleConnectorType(apmodule.APPortConnectorType[(int)APPort.T], actualModuleAddFilter.ConnectorType));
                                    }
                                    else
                                    {
                                        actualModuleAddFilter.PortDirection = APPort.OUT.ToString();

                                        if (ModuleAddPort.SelectedItem != null && ap_network_model.SelectedItem != null && ModuleAddPort.SelectedItem.ToString().StartsWith("OUT", StringComparison.OrdinalIgnoreCase))
                                        {
                                            actualModuleAddFilter.FieldbusType = ap_network_model.SelectedItem.APPortFieldbusType[(int)APPort.OUT];
                                            actualModuleAddFilter.ConnectorType = ap_network_model.SelectedItem.APPortConnectorType[(int)APPort.OUT];
                                        }
                                        else if (ModuleAddPort.SelectedItem != null && ap_network_model.SelectedItem != null)
                                        {
                                            actualModuleAddFilter.FieldbusType = ap_network_model.SelectedItem.APPortFieldbusType[(int)APPort.T];
                                            actualModuleAddFilter.ConnectorType = ap_network_model.SelectedItem.APPortConnectorType[(int)APPort.T];
                                        }
                                        return apmodule.APPortAvailability[(int)APPort.IN].Equals(true) && apmodule.APPortFieldbusType[(int)APPort.IN].Equals(actualModuleAddFilter.FieldbusType) && APHelpers.CheckCompatibleConnectorType(apmodule.APPortConnectorType[(int)APPort.IN], actualModuleAddFilter.ConnectorType);
                                    }
                                });

                                groupModuleAddFilter.AddFilter(this.filter_port);
                                collectionView.Filter = groupModuleAddFilter.Filter;
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        private void AddAPModules_CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.AddAPModules_Popup.IsOpen = false;
        }

        /// <summary>
        /// Checks ModuleAddVirtual for catalogue codes in the listed inclusive ranges and clears it
        /// for all others; 8300 checks it, 8291 clears it.
        /// </summary>
        private void APModules_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                var selected_item = dataGrid.SelectedItem as APModuleId;
                if (selected_item != null)
                {
                    if ((selected_item.Code >= 8292 && selected_item.Code <= 8310) ||
                        (selected_item.Code >= 8272 && selected_item.Code <= 8290) ||
                        (selected_item.Code >= 8272 && selected_item.Code <= 8290))
                    {
                        ModuleAddVirtual.IsChecked = true;
                    }
                    else
                    {
                        ModuleAddVirtual.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a text predicate on each keystroke: entries match by Name, or by Type when Name
        /// is null, using a case-sensitive Contains against the current box text, so an empty box
        /// matches every entry.
        /// </summary>
        private void APModules_FilterChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox textBox = sender as TextBox;
                var collectionView = APModules.ItemsSource as ListCollectionView;
                if (collectionView != null)
                {
                    this.filter_text = new Predicate<object>(o => 
                    {
                        var apmodule = o as APModuleId;
                        if(apmodule.Name == null)
                        {
                            return apmodule.Type.Contains(textBox.Text);
                        }
                        else
                        {
                            return apmodule.Name.Contains(textBox.Text);
                        }
                    });
                    groupModuleAddFilter.AddFilter(this.filter_text);
                    collectionView.Filter = groupModuleAddFilter.Filter;
                }
            }
            catch { }
        }

        /// <summary>
        /// Hovering shows the write info box at 300 units high; InfoMemoryTriggerPopup_MouseLeave
        /// collapses it to 0.
        /// </summary>
        private void InfoMemoryTriggerPopup_MouseEnter(object sender, MouseEventArgs e)
        {
            InfoBoxFieldsWrite.Height = 300;
        }

        private void InfoMemoryTriggerPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            InfoBoxFieldsWrite.Height = 0;
        }

        /// <summary>
        /// Moves a tab into a separate window. The button sits in the tab header template, so the
        /// TabItem is found through DockPanel, Border and Grid parents and the Grid's
        /// TemplatedParent; any break in that chain returns without change.
        /// </summary>
        private void TabItem_Enlarge_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button enlarge_button = sender as Button;
                if (enlarge_button == null) return;

                var dp = enlarge_button.Parent as DockPanel;
                if (dp == null) return;

                var border = dp.Parent as Border;
                if (border == null) return;

                var grid2 = border.Parent as Grid;
                if (grid2 == null) return;

                TabItem tabitem = grid2.TemplatedParent as TabItem;

                if (this.APTabControl.Items.Count == 0 || tabitem == null)
                    return;

                // A WPF element has only one logical parent, so the tab item is removed from the
                // tab control before it is handed to the window.
                this.APTabControl.Items.Remove(tabitem);

                // Detaching the handler stops a second click from running this method while the
                // tab is in the window; the handler itself is passed to TempWindow along with the
                // tab control, the tab and the button.
                enlarge_button.Click -= TabItem_Enlarge_Click;

                Zallevia.Theme.ZalleviaProperties.SetIcon(enlarge_button, Zallevia.Theme.Icons.ControlIcons.GetIcon("shrink7"));

                var win = new TempWindow(this.APTabControl, tabitem, enlarge_button, TabItem_Enlarge_Click, "ExternalWindow");
                win.Show();
            }
            catch { }
        }

        /// <summary>
        /// Marking F5 handled keeps the topology browser from refreshing.
        /// </summary>
        private void browserTopology_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only the first dropped file is parsed.
        /// </summary>
        private void FFWPTab_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Note that you can have more than one file.
                string[] Files = (string[])e.Data.GetData(DataFormats.FileDrop);

                if (Files != null && Files.Count() > 0)
                {
                    var apnview = userCtrl.DataContext as APNetworkViewModel;
                    if (apnview != null)
                    {
                        apnview.ParseFFWP(Files[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Accepting the drag as Copy and marking it handled lets files be dropped on the TextBox,
        /// which would otherwise handle drag-over itself.
        /// </summary>
        private void TextBox_PreviewDragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        /// <summary>
        /// Resets the popup hosting the thumb to a fixed size chosen by the popup's Name, 600 by
        /// 700 for any other name; the popup is found the same way as in onDragDelta.
        /// </summary>
        private void Thumb_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Controls.Primitives.Popup popup = null;
            var thumb = sender as System.Windows.Controls.Primitives.Thumb;
            if (thumb == null) return;

            DependencyObject parent;
            for (parent = thumb.Parent; parent != null; parent = (parent as FrameworkElement).Parent)
            {
                popup = parent as System.Windows.Controls.Primitives.Popup;
                if (popup != null) break;
            }

            if (popup == null) return;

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

        private void InfoBox_CloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.InfoBox_Logging.IsOpen = false;
        }

        /// <summary>
        /// Selects the module named in the text: n/a is removed, the text is split at the slash,
        /// and the second part loses leading I, D, space and colon characters before parsing. "Port
        /// / ID: 12" gives " ID: 12" and then 12; text without a slash or with a non-numeric rest
        /// throws and is ignored.
        /// </summary>
        private void TextBox_TargetID_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var tb = sender as TextBox;
                if (tb == null)
                    return;
                var apnview = tb.DataContext as APNetworkViewModel;
                if (apnview == null)
                    return;
                string res = tb.Text.Replace("n/a", "").Split(new Char[] { '/' })[1];
                if (res != null && res != "")
                {
                    int index = int.Parse(res.TrimStart(new Char[] { 'I', 'D', ' ', ':' }));
                    APModule module = apnview.APList.Where(f => f.APIndex == index).FirstOrDefault();
                    if (module != null)
                    {
                        apnview.SelectedItem = module;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// On a double-click of a port marker, selects the neighbor connected to whichever port of
        /// the selected module lies closest to the pointer.
        /// </summary>
        private void Circle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount >= 2)
                {
                    var apnview = listView.DataContext as APNetworkViewModel;
                    if (apnview == null)
                        return;

                    Point[] end_points = new Point[3];

                    var container = listView.ItemContainerGenerator.ContainerFromIndex(listView.SelectedIndex) as ListViewItem;
                    APModule actual_module = listView.SelectedItem as APModule;

                    // The container and module are captured before the selection is cleared.
                    listView.SelectedItem = null;

                    var img = FindDescendant(container, "module_image") as Image;
                    if (img != null)
                    {
                        end_points[0] = img.TranslatePoint(new Point(img.DesiredSize.Width * actual_module.ImagePortOffset[0, 0], img.DesiredSize.Height * actual_module.ImagePortOffset[0, 1]), mainGrid);
                        end_points[1] = img.TranslatePoint(new Point(img.DesiredSize.Width * actual_module.ImagePortOffset[1, 0], img.DesiredSize.Height * actual_module.ImagePortOffset[1, 1]), mainGrid);
                        end_points[2] = img.TranslatePoint(new Point(img.DesiredSize.Width * actual_module.ImagePortOffset[2, 0], img.DesiredSize.Height * actual_module.ImagePortOffset[2, 1]), mainGrid);
                    }

                    Point act_point = Mouse.GetPosition(mainGrid);
                    
                    double[] dist = new double[3];
                    int mindex = 0;
                    double tmp = double.MaxValue;
                    for (int i = 0; i < 3; i++)
                    {
                        // Euclidean distance in mainGrid coordinates; the strict comparison keeps
                        // the lowest port index on ties, so distances 12, 40 and 12 pick port 0.
                        dist[i] = Math.Sqrt(Math.Pow(act_point.X - end_points[i].X, 2) + Math.Pow(act_point.Y - end_points[i].Y, 2));
                        if(tmp > dist[i])
                        {
                            tmp = dist[i];
                            mindex = i;
                        }
                    }

                    // The neighbor is found by APIndex in APList and set on both the model and the
                    // ListView, which raises the list's SelectionChanged again.
                    var neigh = apnview.APList.Where(f => f.APIndex == actual_module.Neighbors[mindex]).FirstOrDefault();
                    if (neigh != null)
                    {
                        apnview.SelectedItem = neigh;
                        listView.SelectedItem = neigh;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Redraws with PU IDs on: markers for every module, plus neighbor lines when they are
        /// shown; lines are added before markers so the markers stay on top.
        /// </summary>
        private void CheckBox_MankaIDVisible(object sender, RoutedEventArgs e)
        {
            try
            {
                // delete previous result from canvas
                for (int i = testGrid.Children.Count - 1; i >= 0; i--)
                {
                    UIElement uie = testGrid.Children[i];
                    if (uie is Line || uie is Path)
                    {
                        testGrid.Children.Remove(uie);
                    }
                }
                var marked_areas = new List<Tuple<Point, Point>>();
                var neigh_ports = CalculatePorts(this.listView, ref marked_areas, true);
                if (showneighbors != null)
                {
                    if (showneighbors.IsChecked == true)
                    {
                        // calculate port position of selected module
                        var hl = CalculateNeighbors(this.listView, ref marked_areas);
                        if (hl != null)
                        {
                            foreach (var path in hl)
                            {
                                testGrid.Children.Add(path);
                            }
                        }
                    }
                }

                // draw ports
                if (neigh_ports != null)
                {
                    foreach (Path path in neigh_ports)
                    {
                        if (path != null)
                            testGrid.Children.Add(path);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Clears the overlay and, only when neighbors are shown, redraws markers and connection
        /// lines.
        /// </summary>
        private void CheckBox_MankaIDInvisible(object sender, RoutedEventArgs e)
        {
            try
            {
                // delete previous result from canvas
                for (int i = testGrid.Children.Count - 1; i >= 0; i--)
                {
                    UIElement uie = testGrid.Children[i];
                    if (uie is Line || uie is Path)
                    {
                        testGrid.Children.Remove(uie);
                    }
                }
                if (showneighbors != null)
                {
                    if (showneighbors.IsChecked == true)
                    {
                        // calculate port position of selected module
                        var marked_areas = new List<Tuple<Point, Point>>();
                        var neigh_ports = CalculatePorts(this.listView, ref marked_areas, true);
                        var hl = CalculateNeighbors(this.listView, ref marked_areas);
                        if (hl != null)
                        {
                            foreach (var path in hl)
                            {
                                testGrid.Children.Add(path);
                            }
                        }

                        // draw ports
                        if (neigh_ports != null)
                        {
                            foreach (Path path in neigh_ports)
                            {
                                if (path != null)
                                    testGrid.Children.Add(path);
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }
}
