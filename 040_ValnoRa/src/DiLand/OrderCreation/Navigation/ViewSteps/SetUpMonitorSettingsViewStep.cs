/*
 * Order step that shows SetUpMonitorSettingsView and keeps the base defaults for its title and
 * navigation buttons.
 */
using System.Windows;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SetUpMonitorSettingsViewStep : OrderViewStep
    {
        protected override FrameworkElement GetOrderContent()
        {
            return new SetUpMonitorSettingsView();
        }
    }
}
