/*
 * Offers shipping methods for the order and stores the chosen one on the order. Each button shows
 * the total shipping cost of all order summary lines for that method. The options come from the
 * shipping presentation category of the first summary product that has shipping methods.
 */
using System;
using System.Linq;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectShippingMethodViewStep : SelectOptionViewStep
    {
        public SelectShippingMethodViewStep()
        {
            Title = "S_Views_SelectShippingMethod_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            OrderViewState viewState = ViewNavigator.ViewState;

            OrderSummaryResult osr = OrderSummaryHelper.GetOrderSummary(viewState, false);

            // cerco il primo prodotto con shipping methods associati
            Product product = osr.Lines.Select(x => x.Product).Distinct().Where(x => x != null && x.GetAllShippingMethods().Count > 0).FirstOrDefault();
            
            // When no summary product has shipping methods, no options are added.
            if (product != null)
                AddOptionsFromPresentationCategory(add, product.DefaultOutputProfileChannel.OutputProfile.ShippingMethodPresentationCategory);
        }

        protected override bool Display()
        {
            // AlviVik systems never show this step, whatever the products support.
            if (DiLandApp.Core.SystemSettings.IsAlviVik)
                return false;

            OrderViewState viewState = ViewNavigator.ViewState;
            // Display checks the view state's single Product, while AddOptions scans the order
            // summary lines.
            return viewState.Product != null && viewState.Product.GetAllShippingMethods().Count > 0;
        }

        protected override ValnoRa.Base.ButtonContentContext GetUpdatedButtonContentContext(PresentationItem sourceItem, ValnoRa.Base.ButtonContentContext defaultContext)
        {
            ShippingMethod sm = sourceItem as ShippingMethod;
            if (sm != null)
            {
                // The summary is rebuilt for every button, and the cost adds
                // GetShippingCostByProduct for each line with its quantity; lines costing 3 and 2
                // give a total of 5, shown in currency format.
                var osr = OrderSummaryHelper.GetOrderSummary(base.ViewNavigator.ViewState, false);
                decimal total = 0;
                foreach (var line in osr.Lines)
                {
                    var product = line.Product;
                    var quantity = line.Quantity;
                    total += DomainHelper.GetShippingCostByProduct(sm, product, quantity);
                }
                // For shipping methods this replaces the default content and skips the base
                // update; any other item goes through the base.
                defaultContext.Content = total.ToString("C");
                return defaultContext;
            }

            return base.GetUpdatedButtonContentContext(sourceItem, defaultContext);
        }

        protected override void SelectOption(object argument)
        {
            ViewNavigator.ViewState.Order.ShippingMethod = (ShippingMethod)argument;
            base.ViewNavigator.ActivateNextView();
        }
    }
}
