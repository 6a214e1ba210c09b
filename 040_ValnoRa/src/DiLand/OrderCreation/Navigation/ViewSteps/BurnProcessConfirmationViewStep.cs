/*
 * Decides whether to show a password-based process confirmation screen before burn operations, and
 * supplies that screen. The step appears only when a confirmation password is configured and the
 * burn-confirmation setting is on. It cannot time out, forces the previous-view button hidden and
 * shows no button bar.
 */
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.Jobs;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class BurnProcessConfirmationViewStep : OrderViewStep
    {
        public BurnProcessConfirmationViewStep()
        {
            CanTimeout = false;
            Title = "S_Views_ProcessConfirmation_Title";
            ForceHideActivatePreviousViewButton = true;
            DisplayButtonBar = false;
        }

        protected override bool Display()
        {
            var settings = DiLandApp.Core.Settings;
            var viewState = ViewNavigator.ViewState;

            // A null or empty password hides the step even when burn confirmation is required, so
            // both settings must be set.
            if (string.IsNullOrEmpty(settings.ProcessConfirmationPassword))
                return false;

            if (settings.RequiresProcessConfirmationOnBurnOperations)
                return true;

            return false;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new ProcessConfirmationView();
        }
    }
}
