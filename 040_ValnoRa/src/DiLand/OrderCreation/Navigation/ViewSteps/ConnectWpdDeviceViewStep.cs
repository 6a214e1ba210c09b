using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Asks for a WPD device; IXVONO print tool products hide the next button.
    /// </summary>
    internal class ConnectWpdDeviceViewStep : OrderViewStep
    {
        public ConnectWpdDeviceViewStep()
        {
            this.Title = "S_Views_InsertRemovableMedia_Title";

            if(DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
            {
                ForceHideActivateNextViewButton = true;
            }
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new WpdDeviceConnectionView(true);
        }
    }
}
