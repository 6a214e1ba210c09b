/*
 * Shows the operator details view for the current order. It appears only when the setting enables
 * this view, an order exists and that order has a non-empty operator code. The step cannot time
 * out.
 */
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using System.Windows.Controls;
using ValnoRa.DiLand.WindowsApp;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class OrderOperatorDetailsViewStep : OrderViewStep
    {
        public OrderOperatorDetailsViewStep()
        {
            Title = "S_Views_OrderOperatorDetails_Title";
            CanTimeout = false;
        }

        protected override bool Display()
        {
            if (!DiLandApp.Core.Settings.DisplayOrderOperatorDetailsView)
                return false;

            // The null check must come before the operator code check, which dereferences the
            // order.
            if (ViewNavigator.ViewState.Order == null)
                return false;
            if (string.IsNullOrEmpty(ViewNavigator.ViewState.Order.OperatorCode))
                return false;
            return true;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new OrderOperatorDetailsView() { };
        }
    }
}
