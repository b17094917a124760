/*
 * Backstage entry showing only a fixed "About AP_Tool" caption and lamp icon; it sets no command.
 */
using Zallevia.CustomWindow.BackstageViewModels;
using Zallevia.Theme.Icons;

namespace AP_Tool.ViewModels
{
    public class AboutToolViewModel : BackstageItemViewModel
    {
        /// <summary>
        /// Standard ctor
        /// </summary>
        public AboutToolViewModel()
        {
            this.Caption = "About AP_Tool";
            this.Icon = ControlIcons.GetIcon("lamp8");
        }
    }
}
