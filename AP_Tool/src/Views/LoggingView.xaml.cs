/*
 * Code-behind for the logging view; it only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace AP_Tool.Views
{
    /// <summary>
    /// Interaktionslogik für LoggingView.xaml
    /// </summary>
    public partial class LoggingView : UserControl
    {
        public LoggingView()
        {
            InitializeComponent();
        }
    }
}
