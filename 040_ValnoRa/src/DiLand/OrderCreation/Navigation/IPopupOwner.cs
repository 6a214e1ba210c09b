/*
 * Declares operations to open and close a dialog, a floating window and a popup. Each opener takes
 * an optional timeout, and dialogs and popups also take optional callbacks. The dialog and popup
 * close calls accept an optional result object, which is null by default.
 */
using System;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation
{
	internal interface IPopupOwner
	{
		void CloseDialog(object result = null);
		void CloseFloatingWindow();
		void ClosePopup(object result = null);
		void OpenDialog(string title, string helpMessage, FrameworkElement content, Action onConfirm = null, Action onCancel = null, TimeSpan? timeout = null);
		void OpenFloatingWindow(string title, FrameworkElement element, FrameworkElement control, bool showClose = false, TimeSpan? timeout = null);
		void OpenPopup(FrameworkElement element, Action<object> onClosed = null, TimeSpan? timeout = null);
	}
}
