/*
 * Closes a tab from inside its content by finding the enclosing TabItem, then that tab's
 * TabControl, and removing the tab.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.ComponentModel;
using Base = ValnoRa.Base;

namespace ValnoRa.DiLand.WindowsApp
{
    public static class Helper
    {
        public static void CloseTabItem(DependencyObject dep)
        {
            TabItem tabItem = Base.WindowsUtils.FindAncestor<TabItem>(dep);
            TabControl tabControl = Base.WindowsUtils.FindAncestor<TabControl>(tabItem);
            // In WPF, Items.Remove throws when the TabControl is bound through ItemsSource.
            tabControl.Items.Remove(tabItem);
        }
    }
}
