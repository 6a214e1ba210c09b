/*
 * Shows the PayPal view under its own title; there is no Display override, so whether the step
 * appears is left to OrderViewStep.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class PayPalViewStep : OrderViewStep
    {

        public PayPalViewStep()
        {
            Title = "S_Views_PayPal_Title"; 
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new PayPalView();
        }
    }
}
