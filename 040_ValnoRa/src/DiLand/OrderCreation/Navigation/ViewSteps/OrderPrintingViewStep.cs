/*
 * Shows the printing progress view for the current order without timing out, and passes on whether
 * the order may be cancelled from it.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.Base.Jobs;
using System.Windows;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.Converters;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class OrderPrintingViewStep : FullControlViewStep
    {
        private readonly bool canCancelOrder;

        /// <summary>
        /// canCancelOrder defaults to false, so callers must opt in to cancellation.
        /// </summary>
        public OrderPrintingViewStep(bool canCancelOrder = false)
        {
            this.CanTimeout = false;
            this.canCancelOrder = canCancelOrder;
        }

        protected override bool Display()
        {
            // Demo-licensed installations skip the step; otherwise it needs an order that supports
            // printing progress.
            if (DiLandApp.Core.LicensedFeatures.Demo)
                return false;

            OrderViewState viewState = ViewNavigator.ViewState;
            return viewState.Order != null && viewState.Order.SupportsPrintingProgress;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new PrintingOrderView(this.canCancelOrder);
        }
    }
}
