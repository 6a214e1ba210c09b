/*
 * Polls every 3 seconds whether activation verifies and, once it does, stops polling, marks the
 * software as activated and moves to the next view. Polling also stops when the view unloads.
 * ConfirmView returns false, so the caller does not move on by itself; the next view is activated
 * only from the confirmation callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ValnoRa.Base.Jobs;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.SL.SilverlightApp.Navigation;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
    public partial class ConnectHardwareKeyView
    {
        private readonly JobScheduler scheduler = new JobScheduler();

        public ConnectHardwareKeyView()
        {
            InitializeComponent();
            scheduler.ScheduleEvery(TimeSpan.FromSeconds(3), new RelayJob(VerifyIfHardwareKeyIsConnected));
            Unloaded += ConnectHardwareKeyView_Unloaded;
        }

        private void ConnectHardwareKeyView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops polling once the view leaves the tree, so checks do not continue in the
            // background.
            scheduler.Stop();
        }

        public bool ConfirmView()
        {
            var navigator = ViewUtils.GetNavigator(this);
            ViewUtils.ShowConfirmation(this, "S_Views_ConnectHardwareKey_WarningStyleActivation", () =>
            {
                navigator.ActivateNextView();
            });
            return false;
        }

        private void VerifyIfHardwareKeyIsConnected()
        {
            if (DiLandApp.Core.VerifyActivation(false))
            {
                scheduler.Stop();
                // Navigation and view state are changed through the view's dispatcher rather than
                // from the scheduler's callback.
                Dispatcher.InvokeAsync(() =>
                {
                    var navigator = ViewUtils.GetNavigator(this);
                    navigator.ViewState.IsSoftwareActivated = true;
                    navigator.ActivateNextView();
                });
            }
        }
    }
}
