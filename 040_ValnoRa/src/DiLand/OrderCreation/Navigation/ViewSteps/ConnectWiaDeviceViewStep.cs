/*
 * Shows the step that asks the user to connect a WIA device, with a localized title key and a
 * WiaDeviceConnectionView built with its flag set to true.
 */
using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ConnectWiaDeviceViewStep : OrderViewStep
    {
        public ConnectWiaDeviceViewStep()
        {
            this.Title = "S_Views_InsertRemovableMedia_Title";
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new WiaDeviceConnectionView(true);
        }
    }
}
