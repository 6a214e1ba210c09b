/*
 * Shows the SelvaLor customer registration view under its title; whether the step appears is left
 * to OrderViewStep.
 */
using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class RegisterSelvaLorCustomerViewStep : OrderViewStep
    {
        public RegisterSelvaLorCustomerViewStep()
        {
            Title = "S_Views_RegisterSelvaLorCustomer_Title";
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new RegisterSelvaLorCustomerView();
        }
    }
}
