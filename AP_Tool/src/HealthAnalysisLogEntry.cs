using System.Windows.Media;

namespace AP_Tool
{
    /// <summary>
    /// One queued line of a health analysis report, for the AP system of the given instance.
    /// </summary>
    public class HealthAnalysisLogEntry
    {
        public HealthAnalysisLogEntry(ushort instance, string text, Brush brush)
        {
            Instance = instance;
            Text = text;
            Brush = brush;
        }

        public ushort Instance { get; }
        public string Text { get; }
        public Brush Brush { get; }
    }
}
