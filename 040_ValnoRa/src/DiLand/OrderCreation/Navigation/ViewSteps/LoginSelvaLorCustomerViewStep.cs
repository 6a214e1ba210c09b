/*
 * Shows the SelvaLor login view only while no account and customer information is loaded, the same
 * test that ReadAccountAndCustomerInformationViewStep uses.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class LoginSelvaLorCustomerViewStep : OrderViewStep
    {
        public LoginSelvaLorCustomerViewStep()
        {
            Title = "Login";
        }

        protected override bool Display()
        {
            return DiLandApp.Core.AccountAndCustomerInformation == null;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new LoginSelvaLorCustomerView();
        }
    }
}
