/*
 * Asks whether the order should include a device backup on disc, and only on systems that support
 * it. Both answers record the choice in Order.GetDeviceBackupOnDisc and then move on. These
 * answers are the only way forward because the next button is hidden.
 */
using System.Windows;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class DeviceBackupViewStep : OrderViewStep
    {
        public DeviceBackupViewStep()
        {
            Title = string.Empty;
            ForceHideActivateNextViewButton = true;
        }

        public override bool HasLongInitialization { get { return true; } }

        protected override bool Display()
        {
            return DiLandApp.Core.SystemSettings.SupportsDeviceBackupOnDisc;
        }

        protected override FrameworkElement GetOrderContent()
        {
            var message = LocManager.GetString("S_Views_DeviceBackup_Message");
            return new ConfirmationView(message, true, OnYes, OnNo);
        }

        private void OnNo(DependencyObject owner)
        {
            // The navigator is found from the owner that the confirmation view passes in, not from
            // this step.
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(owner);
            var vs = viewNavigator.ViewState;
            vs.Order.GetDeviceBackupOnDisc = false;
            viewNavigator.ActivateNextView();
        }

        private void OnYes(DependencyObject owner)
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(owner);
            var vs = viewNavigator.ViewState;
            vs.Order.GetDeviceBackupOnDisc = true;
            viewNavigator.ActivateNextView();
        }
    }
}
