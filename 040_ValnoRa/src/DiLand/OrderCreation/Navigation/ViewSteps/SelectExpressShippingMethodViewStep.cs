/*
 * Offers a Standard or Express shipping choice once per order, when any product's default output
 * channel charges an express fee. The chosen option's boolean becomes the order's express flag. A
 * view state flag stops the question from being asked again, and the navigator then moves on to
 * the next view.
 */
using System;
using System.Linq;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Jobs;
using DevExpress.Xpo;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SelectExpressShippingMethodViewStep : SelectOptionViewStep
    {
        public SelectExpressShippingMethodViewStep()
        {
            Title = "S_Views_SelectShippingMethod_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            // Each option carries its value, false for Standard and true for Express, and
            // SelectOption receives it as the argument.
            add(new Option(new ButtonContentContext("Standard"), false));
            add(new Option(new ButtonContentContext("Express"), true));
        }

        protected override bool Display()
        {
            // AlviVik systems never offer the shipping choice.
            if (DiLandApp.Core.SystemSettings.IsAlviVik)
                return false;

            var viewState = ViewNavigator.ViewState;

            if (viewState.ExpressShippingMethodAlreadySelected)
                return false;

            var orderSummary = OrderSummaryHelper.GetOrderSummary(viewState, false);
            // Summary lines without a product are dropped before their channels are checked.
            var products = from x in orderSummary.Lines select x.Product into x where x != null select x;

            foreach (var product in products)
            {
                // One product with an express fee above zero is enough. For example, fees of 0 and
                // 3 show the step, while fees of 0 and 0 hide it.
                if (product.DefaultOutputProfileChannel != null && product.DefaultOutputProfileChannel.GetExpressShippingFee() > 0)
                    return true;
            }

            return false;
        }

        protected override void SelectOption(object argument)
        {
            // The flag is set before moving on, so when navigation comes back to this step,
            // Display returns false.
            ViewNavigator.ViewState.ExpressShippingMethodAlreadySelected = true;
            ViewNavigator.ViewState.Order.ExpressShippingMethod = (bool)argument;

            ViewNavigator.ActivateNextView();
        }
    }
}
