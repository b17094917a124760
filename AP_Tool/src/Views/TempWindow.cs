using System.Windows;
using System.Windows.Controls;

namespace AP_Tool.Views
{
    /// <summary>
    /// A window that shows one tab taken out of a tab control. The tab keeps its header, so its
    /// button now brings the tab back: a click on it, or closing the window, returns the tab to
    /// its tab control and gives the button its own click handler again.
    /// </summary>
    public class TempWindow : Window
    {
        private readonly TabControl _origin;
        private readonly TabControl _tabs = new TabControl();
        private readonly TabItem _tabItem;
        private readonly Button _button;
        private readonly RoutedEventHandler _originClick;

        public TempWindow(TabControl origin, TabItem tabItem, Button button, RoutedEventHandler originClick, string name)
        {
            _origin = origin;
            _tabItem = tabItem;
            _button = button;
            _originClick = originClick;

            Name = name;
            Title = tabItem.Header as string ?? name;
            _tabs.Style = origin.Style;
            _tabs.ItemContainerStyle = origin.ItemContainerStyle;
            _tabs.Items.Add(tabItem);
            _tabs.SelectedItem = tabItem;
            Content = _tabs;

            _button.Click += Shrink_Click;
            Closed += TempWindow_Closed;
        }

        private void Shrink_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TempWindow_Closed(object sender, System.EventArgs e)
        {
            _button.Click -= Shrink_Click;
            _tabs.Items.Remove(_tabItem);
            _button.ClearValue(Zallevia.Theme.ZalleviaProperties.IconProperty);
            _button.Click += _originClick;
            _origin.Items.Add(_tabItem);
            _origin.SelectedItem = _tabItem;
        }
    }
}
