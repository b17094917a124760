/*
 * Shows connector positions of the module being added or edited as small blue circles on the
 * canvas canv_test, laid over module_image. Positions come from the view model's
 * ModuleToAddEdit.ConnectorOffset as fractions of the image size, translated into the coordinates
 * of add_custom_model_grid. The check box handler draws or clears the circles, and the canvas size
 * handler redraws them only while some are shown, so the check box state decides visibility across
 * resizes. Both handlers swallow every exception, keeping whatever was drawn before it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using AP_Tool.ViewModels;

namespace AP_Tool.Views
{
    /// <summary>
    /// Interaction logic for AddCustomModuleView.xaml
    /// </summary>
    public partial class AddCustomModuleView : UserControl
    {
        public AddCustomModuleView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clears first so repeated events never stack circles; an IsChecked of null takes the
        /// drawing branch, because only false clears.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.canv_test.Children.Clear();
                Point p = new Point(0, 0);
                CheckBox box = sender as CheckBox;
                if (box.IsChecked == false)
                {
                    this.canv_test.Children.Clear();
                }
                else
                {
                    AddCustomModuleViewModel setModel = box.DataContext as AddCustomModuleViewModel;
                    // If module_image is not an Image nothing is drawn; a DataContext that is not
                    // an AddCustomModuleViewModel leaves setModel null, and the first access
                    // throws into the empty catch.
                    if (this.module_image is Image image)
                    {
                        // Exactly the first three connector entries are read, each an x,y pair; a
                        // shorter array throws into the catch after the earlier circles have been
                        // added.
                        for (int i = 0; i < 3; i++)
                        {
                            // Only offsets within 0 to 1 on both axes, that is inside the image,
                            // get a circle; any other value skips that connector.
                            if (setModel.ModuleToAddEdit.ConnectorOffset[i][0] >= 0 && setModel.ModuleToAddEdit.ConnectorOffset[i][0] <= 1 && setModel.ModuleToAddEdit.ConnectorOffset[i][1] >= 0 && setModel.ModuleToAddEdit.ConnectorOffset[i][1] <= 1)
                            {
                                // Example: DesiredSize 200 by 100 and offset (0.5, 0.25) give
                                // image point (100, 25), which TranslatePoint turns into grid
                                // coordinates used directly as the canvas position.
                                p = image.TranslatePoint(new Point(image.DesiredSize.Width * setModel.ModuleToAddEdit.ConnectorOffset[i][0], image.DesiredSize.Height * setModel.ModuleToAddEdit.ConnectorOffset[i][1]), this.add_custom_model_grid);
                                Ellipse ellipse = new Ellipse();
                                ellipse.Stroke = System.Windows.Media.Brushes.Black;
                                ellipse.Fill = System.Windows.Media.Brushes.SkyBlue;
                                ellipse.Height = 16;
                                ellipse.Width = 16;
                                this.canv_test.Children.Add(ellipse);
                                // Subtracting 8, half the 16-pixel size, centres the circle on the
                                // connector point.
                                Canvas.SetTop(ellipse, p.Y - 8);
                                Canvas.SetLeft(ellipse, p.X - 8);
                            }
                        }
                    }
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Depth-first, pre-order search of the visual tree: returns parent itself if its Name
        /// matches, otherwise the first match among the children in order, and null when nothing
        /// matches, parent is null or an exception occurs.
        /// </summary>
        private DependencyObject FindDescendant(DependencyObject parent, string name)
        {
            try
            {
                if (parent == null) return null;

                var fe = parent as FrameworkElement;
                if (fe != null)
                {
                    if (fe.Name == name) return parent;
                }

                int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                    DependencyObject result = FindDescendant(child, name); // recursive call
                    if (result != null) return result;
                }
            }
            catch
            { }
            return null;
        }

        private void canv_test_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                Canvas canvas = sender as Canvas;
                // An empty canvas means the circles are off, so nothing is redrawn and a resize
                // keeps them hidden.
                if (canvas != null && canvas.Children != null && canvas.Children.Count > 0)
                {
                    Point p = new Point(0, 0);
                    AddCustomModuleViewModel setModel = canvas.DataContext as AddCustomModuleViewModel;

                    if (this.module_image is Image image && setModel != null)
                    {
                        // Old circles are removed before recomputing, because the image's
                        // translated position can differ after the resize.
                        canvas.Children.Clear();
                        for (int i = 0; i < 3; i++)
                        {
                            if (setModel.ModuleToAddEdit.ConnectorOffset[i][0] >= 0 && setModel.ModuleToAddEdit.ConnectorOffset[i][0] <= 1 && setModel.ModuleToAddEdit.ConnectorOffset[i][1] >= 0 && setModel.ModuleToAddEdit.ConnectorOffset[i][1] <= 1)
                            {
                                p = image.TranslatePoint(new Point(image.DesiredSize.Width * setModel.ModuleToAddEdit.ConnectorOffset[i][0], image.DesiredSize.Height * setModel.ModuleToAddEdit.ConnectorOffset[i][1]), this.add_custom_model_grid);
                                Ellipse ellipse = new Ellipse();
                                ellipse.Stroke = System.Windows.Media.Brushes.Black;
                                ellipse.Fill = System.Windows.Media.Brushes.SkyBlue;
                                ellipse.Height = 16;
                                ellipse.Width = 16;
                                this.canv_test.Children.Add(ellipse);
                                Canvas.SetTop(ellipse, p.Y - 8);
                                Canvas.SetLeft(ellipse, p.X - 8);
                            }
                        }
                    }

                }
            }
            catch
            { }

        }

    }
}
