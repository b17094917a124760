using CommunityToolkit.Mvvm.ComponentModel;

namespace AP_Tool.ViewModels
{
    /// <summary>
    /// Base for view models that need the main window view model; the reference is set once through
    /// the constructor and raises change notification when replaced.
    /// </summary>
    public class APViewModel : ObservableObject
    {
        private MainWindowViewModel mainModel;

        public APViewModel(MainWindowViewModel view_model)
        {
            MainModel = view_model;
        }

        /// <summary>
        /// Main view model reference to handle all main modules and objects regarding interfaces and connections.
        /// </summary>
        public MainWindowViewModel MainModel
        {
            get => mainModel;
            set
            {
                mainModel = value;
                OnPropertyChanged(nameof(MainModel));
            }
        }
    }
}
