/*
 * Shows the embedded web browser login view with no title and no next button, and also without the
 * button bar on DSTmini setups.
 */
using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SocialNetworkWebBrowserLoginViewStep : SocialNetworkLoginViewStep
    {
        public SocialNetworkWebBrowserLoginViewStep()
        {
            // This runs after the base constructor, which sets a login title and hides going back,
            // so the title set there is cleared here.
            this.Title = string.Empty;
            this.ForceHideActivateNextViewButton = true;

            if(DiLandApp.Core.SystemSettings.IsDSTmini)
            {
                // On DSTmini the whole button bar is hidden as well.
                DisplayButtonBar = false;
            }
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new SocialNetworkWebBrowserLoginView();
        }
    }
}
