/*
 * Builds a context menu with a single "Switch to IO-Link view" item when the module code in
 * values[0] is an IO-Link module or the flag in values[1] is true. Otherwise it returns null, so
 * no menu appears. The item's click handler takes the APModule from the item's DataContext. It
 * reuses an IO-Link tab already open for the same network model, selecting that tab and the module
 * as master. Otherwise it opens a new IO-Link tab for the network and selects it.
 */
using AP_Tool.Helper;
using AP_Tool.ObjectModels;
using AP_Tool.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AP_Tool.Views
{
    public class ModuleCodeIOLinkCapableToContextMenuConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values == null || values.Length < 2)
                    return null;

                // Casts throw on unboxed types other than int and bool, which the catch turns into
                // no menu.
                if (APHelpers.IsIOLModule((int)values[0]) || (bool)values[1])
                {
                    // A new menu and handler are created on each conversion, so every binding
                    // update yields a fresh menu.
                    ContextMenu menu = new ContextMenu();
                    MenuItem item = new MenuItem
                    {
                        Header = $"Switch to IO-Link view"
                    };
                    item.Click += MenuItem_OpenIOLMultiple;
                    menu.Items.Add(item);
                    return menu;
                }
            }
            catch
            {

            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private void MenuItem_OpenIOLMultiple(object sender, RoutedEventArgs e)
        {
            try
            {
                FrameworkElement senderElement = sender as FrameworkElement;
                // When the sender has no APModule DataContext, module is null and the click does
                // nothing.
                APModule module = senderElement.DataContext as APModule;
                if (module != null && module.ApNetworkModelRef != null && module.ApNetworkModelRef.ParentModel != null)
                {
                    foreach (ViewTabItem tabViewItem in module.ApNetworkModelRef.ParentModel.TabItems)
                    {
                        if (tabViewItem.Content != null && tabViewItem.Content is IOLinkView)
                        {
                            IOLinkViewModel ioLinkView = (tabViewItem.Content as IOLinkView).DataContext as IOLinkViewModel;
                            // A tab matches when its selected master, or its first master if none
                            // is selected, refers to the same network model as the clicked module.
                            if ((ioLinkView.SelectedIOLMaster ?? ioLinkView.IOLMasterList?.FirstOrDefault())?.ApNetworkModelRef?.Equals(module.ApNetworkModelRef) == true)
                            {
                                module.ApNetworkModelRef.ParentModel.SelectedTab = tabViewItem;
                                // If the module is not in that tab's master list, FirstOrDefault
                                // returns null and the selection is cleared.
                                ioLinkView.SelectedIOLMaster = ioLinkView.IOLMasterList.FirstOrDefault(mod => mod.Equals(module));
                                return;
                            }
                        }
                    }
                    List<APModule> selectedApModules = new List<APModule>();
                    // The new tab gets every module on the network that is IO-Link by code or
                    // reports IO-Link support, excluding module codes 150 and 151.
                    selectedApModules.AddRange(module.ApNetworkModelRef.APList.Where(ap => (APHelpers.IsIOLModule(ap.ModuleCode) || ap.IOLinkSupport) && !ap.ModuleCode.Equals(150) && !ap.ModuleCode.Equals(151)));
                    module.ApNetworkModelRef.ParentModel.TabItems.Add(new ViewTabItem
                    {
                        Header = $"IO-Link IP={module.ApNetworkModelRef.UsedIPAddress.ToString()}",
                        Content = new IOLinkView(selectedApModules, module)
                    });

                    // The tab added just above is the last one, so this switches to it.
                    module.ApNetworkModelRef.ParentModel.SelectedTab = module.ApNetworkModelRef.ParentModel.TabItems.Last();
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
