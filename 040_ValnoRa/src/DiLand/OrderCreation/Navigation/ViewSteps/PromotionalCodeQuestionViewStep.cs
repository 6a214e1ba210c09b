/*
 * Asks a yes/no question about whether the customer has a promotional code. It is shown when the
 * order carries a Lannelix promotion-code error, or when no code is set and some used output
 * profile supports codes. Both answers clear the stored code and error. No moves to the next view,
 * while Yes starts a one-step task with InsertPromotionalCodeViewStep.
 */
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Linq;
using System.Text;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    sealed class PromotionalCodeQuestionViewStep : OrderViewStep
    {
        public PromotionalCodeQuestionViewStep()
        {
            this.Title = string.Empty;
            this.ForceHideActivateNextViewButton = true;
        }

        protected override bool Display()
        {
            OrderViewState state = base.ViewNavigator.ViewState;
            // non dovrebbe mai entrare se già la promotional code è precompilata, ma nel caso in cui succeda hanno comunque diritto allo sconto
            // se la prenotano al catalog/showroom/pa
            // Questo lo aggiungo per gestire però l'errore arrivato dallo Specter
            if (!string.IsNullOrEmpty(state.Order.LannelixPromotionCodeErrorMessage))
                return true;

            // With a code already present and no error message, the question is skipped.
            if (string.IsNullOrEmpty(state.Order.PromotionalCode))
            {
                OrderCreation.Helpers.OrderSummaryResult s = OrderCreation.Helpers.OrderSummaryHelper.GetOrderSummary(state, false);
                return s.GetUsedOutputProfiles().Any(x => x.SupportsPromotionalCodes);
            }
            return false;
        }

        protected override FrameworkElement GetOrderContent()
        {
            string s = ValnoRa.Base.Lang.LocManager.GetString("S_Views_PromotionalCodeQuestion_Question");
            return new ConfirmationView(s, new bool?(false), new Action<DependencyObject>(OnYes), new Action<DependencyObject>(OnNo));
        }

        private void OnNo(DependencyObject owner)
        {
            // The navigator is found from the element that raised the answer, not taken from this
            // step.
            ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(owner, null);
            viewNavigator.ViewState.Order.PromotionalCode = string.Empty;
            viewNavigator.ViewState.Order.LannelixPromotionCodeErrorMessage = string.Empty;
            viewNavigator.ActivateNextView();
        }

        private void OnYes(DependencyObject owner)
        {
            ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(owner, null);
            // Clearing before the task starts makes InsertPromotionalCodeViewStep's default value,
            // read from Order.PromotionalCode, come up empty.
            viewNavigator.ViewState.Order.PromotionalCode = string.Empty;
            viewNavigator.ViewState.Order.LannelixPromotionCodeErrorMessage = string.Empty;
            viewNavigator.StartTask(new SimpleViewTask(new ViewStep<OrderViewState>[] { new InsertPromotionalCodeViewStep() }), false);
        }
    }
}
