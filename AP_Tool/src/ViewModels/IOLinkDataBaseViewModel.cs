/*
 * Backs a backstage page that shows IO-Link device items and removes the selected one. The list is
 * not held here: IOLinkDevices reads the collection from MainWindowViewModelRef on each access, so
 * it yields null until that reference is set, as after the parameterless constructor. Removal
 * edits that shared collection, so the main window view model sees the change too.
 */
using AP_Tool.ObjectModels.APIODD;
using Zallevia.CustomWindow.BackstageViewModels;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using Zallevia.Theme.Icons;

namespace AP_Tool.ViewModels
{
    public partial class IOLinkDataBaseViewModel : BackstageItemViewModel
    {
        private IODDItem selectedIOLinkDevice;
        private MainWindowViewModel mainWindowViewModelRef;

        public MainWindowViewModel MainWindowViewModelRef { get => mainWindowViewModelRef; set => mainWindowViewModelRef = value; }

        public ObservableCollection<IODDItem> IOLinkDevices => mainWindowViewModelRef?.IOLinkDataBaseItems;

        public IODDItem SelectedIOLinkDevice
        {
            get => selectedIOLinkDevice;
            set
            {
                selectedIOLinkDevice = value;
                OnPropertyChanged(nameof(SelectedIOLinkDevice));
            }
        }

        public IOLinkDataBaseViewModel()
        {
            Caption = "IO-Link Device Database";
            Icon = ControlIcons.GetIcon("upload");
        }

        public IOLinkDataBaseViewModel(MainWindowViewModel main_window_model)
        {
            Caption = "IO-Link Device Database";
            Icon = ControlIcons.GetIcon("upload");
            MainWindowViewModelRef = main_window_model;
        }

        /// <summary>
        /// The toolkit's source generator turns this method into a RemoveIOLDeviceCommand property
        /// for binding.
        /// </summary>
        [RelayCommand]
        private void RemoveIOLDevice()
        {
            IOLinkDevices.Remove(SelectedIOLinkDevice);
        }
    }
}
