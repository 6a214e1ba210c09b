using System.Windows;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Base for login steps; hides going back, and the title depends on the IsLanrenex setting.
    /// </summary>
    internal abstract class SocialNetworkLoginViewStep : OrderViewStep
    {
        public SocialNetworkLoginViewStep()
        {
            this.Title = DiLandApp.Core.SystemSettings.IsLanrenex ? "S_Views_SocialNetworkLogin_SecurityWarning" : "S_Views_SocialNetworkLogin_Title";
            ForceHideGoingBack = true;
        }
    }
}
