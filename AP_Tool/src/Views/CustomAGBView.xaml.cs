/*
 * Shows a licence-acceptance dialog and shuts the application down unless the user accepted. Both
 * buttons record the choice in _userAccepted and then ask the custom dialog to close. The dialog's
 * ClosingRequired event calls back here, and that callback reads the recorded choice.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using System.Windows;
using System.Windows.Controls;

using AP_Tool.ViewModels;



namespace AP_Tool.Views
{
    /// <summary>
    /// Interaction logic for CustomAGBView.xaml
    /// </summary>
    public partial class CustomAGBView : UserControl
    {
        private bool _userAccepted;

        private readonly Zallevia.DialogService.ICustomDialog _customDialog;

        public CustomAGBView(Zallevia.DialogService.ICustomDialog customDialog)
        {
            _customDialog = customDialog;
            // The subscription must exist before either button is clicked, because the shutdown
            // decision is made in this callback.
            _customDialog.ClosingRequired += CustomDialogOnClosingRequired;

            InitializeComponent();

            Copyright.Content = "© Copyright " + GenericHelpers.GetBuildDateTime(Assembly.GetExecutingAssembly()).ToString("yyyy") + ", Zallevia SE & Co. KG. All rights reserved.";
        }

        private void CustomDialogOnClosingRequired(object sender, EventArgs eventArgs)
        {
            // Unsubscribing first means the decision is made once, even if the dialog raises
            // ClosingRequired again.
            _customDialog.ClosingRequired -= CustomDialogOnClosingRequired;
            if (!_userAccepted)
            {
                Application.Current.Shutdown();
            }
        }

        private void ButtonAccept_Click(object sender, RoutedEventArgs e)
        {
            _userAccepted = true;
            _customDialog?.FireClosingRequired();
        }

        private void ButtonNoAccept_Click(object sender, RoutedEventArgs e)
        {
            _userAccepted = false;
            _customDialog?.FireClosingRequired();
        }
    }
}
