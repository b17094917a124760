/*
 * Opens the health analysis window for a network view model and connects its closing event and the
 * open flag.
 */
using System;

namespace AP_Tool
{
    public class WindowHandler
    {
        public WindowHandler() { }

        public void ShowWindow(object dataContext, Int32 height, Int32 width)
        {
            try
            {
                // The window is created for any context, but it is only shown when the context is
                // an APNetworkViewModel.
                AP_Tool.Views.HealthAnalysisWindow healthAnalysisWindow = new AP_Tool.Views.HealthAnalysisWindow() { DataContext = dataContext, Width = width, Height = height };
                ViewModels.APNetworkViewModel viewModel = dataContext as ViewModels.APNetworkViewModel;
                if(viewModel!=null)
                {
                    // The closing handler is attached before the window is shown. The open flag is
                    // set at the same time, which blocks further opens from the main window.
                    healthAnalysisWindow.Closing += viewModel.OnHealthAnalysisWindowClosing;
                    viewModel.xHealthAnalysisWindowOpen = true;
                    healthAnalysisWindow.Show();
                }
            }
            catch
            {

            }
        }
    }
}
