using Zallevia.CustomWindow.BackstageViewModels;
using Zallevia.Theme.Icons;
using Zallevia.Theme.Infrastructure;

namespace AP_Tool.ViewModels
{
    /// <summary>
    /// Close the backstage
    /// </summary>
    public class APCloseViewModel : BackstageItemViewModel
    {
        /// <summary>
        /// Standard ctor
        /// </summary>
        public APCloseViewModel()
        {
            // Button-style item that closes the backstage instead of showing content.
            this.Caption = "Close Backstage";
            this.Icon = ControlIcons.GetIcon("circle-left2");
            this.IsButton = true;
            this.ClickCommand = new RelayCommand(this.OnItemClicked);
        }

        /// <summary>
        /// handle the click on the menu item
        /// </summary>
        /// <param name="obj"></param>
        public void OnItemClicked(object obj)
        {
            // close backstage menu
            this.BackstageViewModel.IsBackstageVisible = false;
            // Resets the selection after hiding, so the next opening does not land on this item.
            this.BackstageViewModel.SetSelectedItem(typeof(BackstageItemViewModel));
        }
    }
}
