/*
 * Hosts the health analysis window; on closing it detaches the rich text log's document from its
 * box.
 */
using Zallevia.CustomWindow;
using System.ComponentModel;

namespace AP_Tool.Views
{
    /// <summary>
    /// Interaction logic for HealthAnalysis.xaml
    /// </summary>
    public partial class HealthAnalysisWindow : ZalleviaMainWindow
    {
        public HealthAnalysisWindow()
        {
            InitializeComponent();

            this.Closing += OnHealthAnalysisWindowClosing;
        }

        public void OnHealthAnalysisWindowClosing(object sender, CancelEventArgs e)
        {
            // This releases the log document from the control as the window closes; the handler
            // never cancels the close.
            health_anaylsis_log_rtf.Document = null;
        }
    }
}
