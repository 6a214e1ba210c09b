/*
 * Sets the order's expected delivery date to the latest date that any output profile reports for
 * its summary lines. AlviVik systems skip the step.
 */
using System;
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
    class SetExpectedDeliveryDateViewStep : ExecuteRelayJobViewStep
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
            // The date starts at DateTime.MinValue, and it stays there when no profile gives a
            // later date or when building the summary fails.
            var maxExpectedDeliveryDate = DateTime.MinValue;
            try
            {
                var orderLinesSummaryByOutputProfile = OrderSummaryHelper.GetOrderSummaryLinesByOutputProfile(viewState);

                foreach (var outputProfile in orderLinesSummaryByOutputProfile.Keys)
                {
                    var explotationDate = outputProfile.GetExpectedDeliveryDate(viewState.Order, orderLinesSummaryByOutputProfile[outputProfile].ToList());
                    // Profiles that return DateTime.MinValue are ignored, and the latest of the
                    // remaining dates wins.
                    if (explotationDate > DateTime.MinValue && explotationDate > maxExpectedDeliveryDate)
                        maxExpectedDeliveryDate = explotationDate;
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop early. The order still receives the maximum found up
                // to that point.
                Logger.Error(ex);
            }

            viewState.Order.ExpectedDeliveryDate = maxExpectedDeliveryDate;          
        }
    }
}
