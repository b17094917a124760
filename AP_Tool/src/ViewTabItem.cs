namespace AP_Tool
{
    /// <summary>
    /// One tab of the main window: the header text and the view it shows.
    /// </summary>
    public class ViewTabItem
    {
        public string Header { get; set; }
        public object Content { get; set; }
    }
}
