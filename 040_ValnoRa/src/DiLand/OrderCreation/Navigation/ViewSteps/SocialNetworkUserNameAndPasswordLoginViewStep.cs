using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Login with a user name and password form.
    /// </summary>
    internal class SocialNetworkUserNameAndPasswordLoginViewStep : SocialNetworkLoginViewStep
    {
        public override string GetInitialDisplayMessage()
        {
            // Setups other than IsLanrenex show the security warning here, since they do not carry it
            // in the title.
            return DiLandApp.Core.SystemSettings.IsLanrenex ? base.GetInitialDisplayMessage() : "S_Views_SocialNetworkLogin_SecurityWarning";
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new SocialNetworkUserNameAndPasswordLoginView();
        }
    }
}
