// Stand-in for the maker's outside library Zallevia.CustomControls: the program's controls as
// plain WPF controls.
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace Zallevia.CustomControls
{
    public class InfoBox : ContentControl
    {
    }

    public class ZalleviaTreeView : TreeView
    {
    }

    /// <summary>
    /// Text box for an IPv4/IPv6 address: IpAddress follows the text while it parses, and the text
    /// follows IpAddress when that is set.
    /// </summary>
    public class IpAddressBox : TextBox
    {
        public static readonly DependencyProperty IpAddressProperty = DependencyProperty.Register(nameof(IpAddress), typeof(IPAddress), typeof(IpAddressBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIpAddressChanged));

        public IPAddress IpAddress
        {
            get { return (IPAddress)GetValue(IpAddressProperty); }
            set { SetValue(IpAddressProperty, value); }
        }

        private static void OnIpAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (IpAddressBox)d;
            if (!(IPAddress.TryParse(box.Text, out var shown) && shown.Equals(e.NewValue)))
                box.Text = e.NewValue?.ToString() ?? "";
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (IPAddress.TryParse(Text, out var address) && !address.Equals(IpAddress))
                IpAddress = address;
        }
    }
}
