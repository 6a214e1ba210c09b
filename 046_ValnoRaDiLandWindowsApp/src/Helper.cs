/*
 * Holds a single WPF helper that closes the tab containing a given element.
 */
using System.Collections.Generic;
using System.Printing;
using System.Windows;
using System.Security.Cryptography;
using System.Windows.Controls;
using ValnoRa.Base.ComponentModel;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.Base;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.SDSystem.Library;
using ThoughtWorks.QRCode.Codec;

namespace ValnoRa.DiLand.WindowsApp
{
	public static class Helper
	{
		public static void CloseTabItem(DependencyObject dep)
		{
			// Walks up from the element to its TabItem, then from that item to its TabControl, and
			// removes the item from the control's Items. The element must sit inside a tab that
			// belongs to a tab control.
			TabItem tabItem = WindowsUtils.FindAncestor<TabItem>(dep);
			TabControl tabControl = WindowsUtils.FindAncestor<TabControl>(tabItem);

			tabControl.Items.Remove(tabItem);
		}
	}
}
