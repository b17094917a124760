// Stand-in for the maker's outside library Zallevia.CustomWindow: the view models of the window's
// backstage menu.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Zallevia.Theme.Infrastructure;

namespace Zallevia.CustomWindow.BackstageViewModels
{
    /// <summary>
    /// One entry of the backstage menu; Icon is a name's glyph from Zallevia.Theme.Icons.ControlIcons.
    /// </summary>
    public class BackstageItemViewModel : INotifyPropertyChanged
    {
        public string Caption { get; set; }
        public string Icon { get; set; }
        public bool IsButton { get; set; }
        public ICommand ClickCommand { get; set; }
        public string AutomationId { get; set; }
        public bool IsLastInGroup { get; set; }
        public BackstageViewModel BackstageViewModel { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The backstage menu: its entries, the selected entry and whether it is shown.
    /// </summary>
    public class BackstageViewModel : INotifyPropertyChanged
    {
        private bool isBackstageVisible;
        private BackstageItemViewModel selectedItem;

        public ObservableCollection<BackstageItemViewModel> BackstageItems { get; } = new ObservableCollection<BackstageItemViewModel>();

        public bool IsBackstageVisible
        {
            get { return isBackstageVisible; }
            set
            {
                isBackstageVisible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBackstageVisible)));
            }
        }

        public BackstageItemViewModel SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedItem)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Selects the first entry of exactly this type, or none.
        /// </summary>
        public void SetSelectedItem(Type itemType)
        {
            SelectedItem = BackstageItems.FirstOrDefault(item => item.GetType() == itemType);
        }
    }

    /// <summary>
    /// Backstage button that ends the program.
    /// </summary>
    public class CloseProgramViewModel : BackstageItemViewModel
    {
        public CloseProgramViewModel(BackstageViewModel backstageViewModel)
        {
            BackstageViewModel = backstageViewModel;
            IsButton = true;
            ClickCommand = new RelayCommand(obj => Application.Current.Shutdown());
        }
    }
}
