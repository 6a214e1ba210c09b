/*
 * Static helpers that let any element in the visual tree reach shell services. Each one searches
 * the element's ancestors for an IPopupOwner, IMessageDisplayer, IAdornerOwner,
 * IParameterizedCommandExecutor or MainView and forwards the call to it. Message, title and help
 * texts are usually treated as resource keys and resolved through LocManager before they are
 * shown. The popup, message and adorner-showing helpers use the found ancestor without a null
 * check, so the caller must sit under such an owner. The parameterized-command, wait, progress and
 * async helpers do nothing when the lookup gives null. ExecuteCommand instead walks up the visual
 * parents and calls a public method by name through reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using ValnoRa.Base;
using ValnoRa.Base.Collections;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.SL.SilverlightApp.Navigation;
using ValnoRa.DiLand.SL.SilverlightApp.Controls;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.DiLand.SL.SilverlightApp.Popups;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation
{
    static class ViewUtils
    {
        public static void CloseDialog(DependencyObject owner, object result)
        {
            // There is no null check, so the element must be placed under an IPopupOwner.
            var popupOwner = owner.FindAncestor<IPopupOwner>();
            popupOwner.CloseDialog(result);
        }

        public static void CloseFloatingWindow(DependencyObject owner)
        {
            var popupOwner = owner.FindAncestor<IPopupOwner>();
            popupOwner.CloseFloatingWindow();
        }

        /// <summary>
        /// Close the currently opened popup.
        /// </summary>
        public static void ClosePopup(DependencyObject owner, object result)
        {
            var popupOwner = owner.FindAncestor<IPopupOwner>();
            popupOwner.ClosePopup(result);
        }
        /// <summary>
        /// Display a long message, which will stay visible for about 4 seconds, to the user.
        /// </summary>
        public static void DisplayLongMessage(DependencyObject owner, string message, Action onClose = null)
        {
            var messageDisplayer = owner.FindAncestor<IMessageDisplayer>();
            // The message is a resource key, and its localized text is shown for 4 seconds,
            // against 2 in DisplayMessage. onClose is passed through unchanged.
            messageDisplayer.DisplayMessage(Base.Lang.LocManager.GetString(message), TimeSpan.FromSeconds(4), onClose);
        }

        public static void DisplayMessage(DependencyObject owner, string message, Action onClose = null)
        {
            var messageDisplayer = owner.FindAncestor<IMessageDisplayer>();
            messageDisplayer.DisplayMessage(Base.Lang.LocManager.GetString(message), TimeSpan.FromSeconds(2), onClose);
        }

        public static void ExecuteCommand(DependencyObject owner, string command)
        {
            // Walks from owner up through VisualTreeHelper parents, and the first element whose
            // type has a public method with exactly this case-sensitive name wins. For example,
            // "ConfirmView" sent from a button inside SelectPhotosView reaches that view, and its
            // bool result is discarded. A matching method that takes parameters makes Invoke
            // throw, since no arguments are passed. If no element matches, nothing happens.
            for (var current = owner; current != null; current = VisualTreeHelper.GetParent(current))
            {
                var method = current.GetType().GetMethods().FirstOrDefault(x => x.Name.Equals(command));
                if (method != null)
                {
                    method.Invoke(current, null);
                    return;
                }
            }
        }

        public static void ExecuteParameterizedCommand(DependencyObject owner, string command, object parameter)
        {
            // When the lookup gives null, the command is dropped without an error.
            var executor = owner.FindAncestor<IParameterizedCommandExecutor>();
            if (executor != null)
            {
                executor.ExecuteParameterizedCommand(command, parameter);
            }
        }

        public static ViewNavigator<OrderViewState> GetNavigator(this DependencyObject owner)
        {
            // Written as an extension, so views can call this.GetNavigator(); every navigator here
            // is typed to OrderViewState.
            return Base.SL.SilverlightApp.Navigation.Navigation.NavigationUtils.GetViewNavigator<OrderViewState>(owner, null);
        }

        public static void HideMessage(DependencyObject owner)
        {
            var messageDisplayer = owner.FindAncestor<IMessageDisplayer>();
            messageDisplayer.HideMessage();
        }

        public static void OpenDialog(DependencyObject owner, string title, FrameworkElement content, Action onConfirm, Action onCancel = null, TimeSpan? timeout = null)
        {
            var popupOwner = owner.FindAncestor<IPopupOwner>();
            // This overload passes an empty help message, and only the title is localized.
            popupOwner.OpenDialog(Base.Lang.LocManager.GetString(title), string.Empty, content, onConfirm, onCancel, timeout);
        }

        public static void OpenDialog(DependencyObject owner, string title, string helpMessage, FrameworkElement content, Action onConfirm = null, Action onCancel = null, TimeSpan? timeout = null)
        {
            var popupOwner = owner.FindAncestor<IPopupOwner>();
            popupOwner.OpenDialog(Base.Lang.LocManager.GetString(title), Base.Lang.LocManager.GetString(helpMessage), content, onConfirm, onCancel, timeout);
        }

        public static void OpenFloatingWindow(DependencyObject owner, string title, FrameworkElement element, FrameworkElement control, bool showClose = false, TimeSpan? timeout = null)
        {
            var popupOwner = owner.FindAncestor<IPopupOwner>();
            // The title is passed as given, without a LocManager lookup.
            popupOwner.OpenFloatingWindow(title, element, control, showClose, timeout);
        }

        public static void OpenPopup(DependencyObject owner, FrameworkElement popup, Action<object> onClosed, TimeSpan? timeout = null)
        {
            var popupOwner = owner.FindAncestor<IPopupOwner>();
            popupOwner.OpenPopup(popup, onClosed, timeout);
        }

        public static void RemoveAllAdorners(DependencyObject owner)
        {
            // With an IAdornerOwner ancestor, only that owner's adorners are removed. Otherwise
            // every IAdornerOwner among the main window's visual children is cleared, and with no
            // main window nothing happens.
            var popupOwner = owner.FindAncestor<IAdornerOwner>();
            if (popupOwner != null)
                popupOwner.RemoveAdorners();
            else if (Application.Current.MainWindow != null)
            {
                foreach (IAdornerOwner element in Application.Current.MainWindow.GetVisualChildren<IAdornerOwner>())
                {
                    element.RemoveAdorners();
                }
            }
        }

        public static void WaitUpdateProgress(DependencyObject owner, int value, int max)
        {
            // Queued on the application dispatcher, so it can be called from a worker thread. Both
            // the ancestor lookup and the progress update then run later on the UI thread, after
            // this method has returned.
            Application.Current.Dispatcher.InvokeAsync(
                () =>
                {
                    MainView view = owner.FindAncestor<MainView>();
                    if (view != null)
                        view.WaitUpdateProgress(value, max);
                });
        }

        public static void RunAsyncAction(DependencyObject owner, Action action, Action uiAction = null)
        {
            // MainView decides how action and uiAction are scheduled; with no MainView ancestor,
            // neither one runs.
            var mainView = owner.FindAncestor<MainView>();
            if (mainView != null)
            {
                mainView.RunAsyncAction(action, uiAction);
            }
        }

        public static void DisplayWait(DependencyObject owner)
        {
            var mainView = owner.FindAncestor<MainView>();
            if (mainView != null)
            {
                mainView.DisplayWait();
            }
        }

        public static void HideWait(DependencyObject owner)
        {
            var mainView = owner.FindAncestor<MainView>();
            if (mainView != null)
            {
                mainView.HideWait();
            }
        }

        /// <summary>
        /// Display an adorner on the top of the application.
        /// </summary>
        public static void ShowAdorner(DependencyObject owner, UIElement adorner)
        {
            var popupOwner = owner.FindAncestor<IAdornerOwner>();
            // Wraps the single adorner in an array because ShowAdorners takes a collection; there
            // is no null check on the owner.
            popupOwner.ShowAdorners(new[] { adorner });
        }

        /// <summary>
        /// Display a confirmation prompt to the user, and invoke the delegate according to their choice.
        /// </summary>
        public static void ShowConfirmation(DependencyObject owner, string message, Action onConfirmed, Action onCanceled = null, TimeSpan? timeout = null)
        {
            message = ValnoRa.Base.Lang.LocManager.GetString(message);
            // Blocks on a modal MessageBox with OK and Cancel. OK calls onConfirmed, which must
            // not be null. Any other result calls onCanceled only if one was given.
            if (MessageBoxResult.OK == MessageBox.Show(message, "photobook+", MessageBoxButton.OKCancel))
            {
                onConfirmed();
            }
            else if (onCanceled != null)
            {
                onCanceled();
            }
        }

        public static void ShowMessage(DependencyObject owner, string message, MessageBoxButtonEx button, Action<object> onClosed, TimeSpan? timeout = null)
        {
            // The message text goes into MessageBoxPopup as given, and onClosed and timeout are
            // forwarded to OpenPopup.
            var popup = new MessageBoxPopup(message, button);
            ViewUtils.OpenPopup(owner, popup, onClosed, timeout);
        }
    }
}
