/*
 * Rebuilds the order's product price records. It first removes the existing records, then groups
 * the order summary lines by the output profile of each product's default channel. Each profile
 * then updates the order's prices for its own group of lines. The step also clears the view
 * state's ShowFinalQuestions flag and is skipped on AlviVik systems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.WindowsApp.Helpers;
using ValnoRa.DiLand.OrderCreation.Helpers;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class UpdateOrderProductPricesViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            if (DiLandApp.Core.SystemSettings.IsAlviVik)
                return false;

            return true;
        }

        protected override void OnExecute()
        {
            var viewState = ViewNavigator.ViewState;

            viewState.ShowFinalQuestions = false;

            if (viewState.Order.OrderProductPrices.Count > 0)
            {
                // DeleteObjectOnRemove makes each removal delete the price object as well.
                // Iterating over a ToList copy allows removing items from the collection inside
                // the loop.
                viewState.Order.OrderProductPrices.DeleteObjectOnRemove = true;
                foreach (var orderProductPrice in viewState.Order.OrderProductPrices.ToList())
                    viewState.Order.OrderProductPrices.Remove(orderProductPrice);
            }

            var orderLinesByOutputProfile = new Dictionary<OutputProfile, ICollection<OrderLineSummary>>();

            var orderSummary = OrderSummaryHelper.GetOrderSummary(viewState, false);
            foreach (var orderSummaryLine in orderSummary.Lines)
            {
                try
                {
                    // Lines without a product are skipped. A product with no default channel
                    // throws when its OutputProfile is read, and the catch logs it, so only that
                    // line is left out.
                    if (orderSummaryLine.Product != null)
                    {
                        var outputProfile = orderSummaryLine.Product.DefaultOutputProfileChannel.OutputProfile;
                        if (!orderLinesByOutputProfile.ContainsKey(outputProfile))
                            orderLinesByOutputProfile.Add(outputProfile, new List<OrderLineSummary>());

                        // Each line gets a new summary copy holding its product, paper type,
                        // quantity, page count and line guid.
                        orderLinesByOutputProfile[outputProfile].Add(new OrderLineSummary()
                        {
                            Product = orderSummaryLine.Product,
                            PaperType = orderSummaryLine.PaperType,
                            Quantity = orderSummaryLine.Quantity,
                            NumberOfPages = orderSummaryLine.NumberOfPages,
                            CurrentOrderLineGuid = orderSummaryLine.CurrentOrderLineGuid
                        });
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }

            // Prices are recalculated only for profiles that have at least one line, although
            // every old price record was removed above.
            foreach (var outputProfile in orderLinesByOutputProfile.Keys)
                outputProfile.UpdateOrderProductPrices(viewState.Order, orderLinesByOutputProfile[outputProfile].ToList());
        }
    }
}
