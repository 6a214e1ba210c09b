/*
 * Shows the payment view when the order state requires it. During its long initialization, it
 * opens the payment system for the order summary's total price. The previous-view button is forced
 * hidden while this step is shown.
 */
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    sealed class PaymentViewStep : OrderViewStep
    {
        public PaymentViewStep()
        {
            this.Title = "S_Views_Payment_Title";
            // Se il pagamento è in corso altrimenti si puà tornare indietro e cancellare l'ordine su Sumup
            this.ForceHideActivatePreviousViewButton = true;
        }

        public override bool HasLongInitialization
        {
            get
            {
                return true;
            }
        }

        public override void Initialize()
        {
            // The base initialization runs before the amount is read and the payment system
            // opened.
            base.Initialize();

            OrderViewState state = this.ViewNavigator.ViewState;

            decimal amount = OrderCreation.Helpers.OrderSummaryHelper.GetOrderSummary(state, false).Price;
            // Payment opens in Initialize, which HasLongInitialization marks as slow, rather than
            // when the view content is built.
            DiLandApp.Core.PaymentSystem.Open(amount);
        }

        protected override bool Display()
        {
            OrderViewState state = this.ViewNavigator.ViewState;
            return state.HasToDisplayPaymentScreen();
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new PaymentView();
        }
    }
}
