/*
 * Contract for opening and closing three kinds of overlays: dialogs with a title, help text and
 * optional confirm and cancel callbacks; floating windows with an optional close button; and
 * popups that report a result object to onClosed. Each open method takes an optional timeout, and
 * the dialog and popup close methods take an optional result.
 */
using System;
using System.Windows;

namespace ValnoRa.Base.ComponentModel
{
    public interface IPopupOwner
    {
        void CloseDialog(object result = null);
        void CloseFloatingWindow();
        void ClosePopup(object result = null);
        void OpenDialog(string title, string helpMessage, FrameworkElement content, Action onConfirm = null, Action onCancel = null, TimeSpan? timeout = null);
        void OpenFloatingWindow(string title, FrameworkElement element, FrameworkElement control, bool showClose = false, TimeSpan? timeout = null);
        void OpenPopup(FrameworkElement element, Action<object> onClosed = null, TimeSpan? timeout = null);
    }
}
