/*
 * Asks whether to save the order for later or process it now. The two flags it sets always hold
 * opposite values, and ProcessOrderAtEnd later decides whether the home payment step is displayed.
 */
using System;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectIfSaveForLaterOrProcessNowViewStep : SelectOptionViewStep
    {
        public SelectIfSaveForLaterOrProcessNowViewStep()
        {
            Title = "S_Views_SelectIfSaveForLaterOrProcessNow_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            add(new Option(new ValnoRa.Base.ButtonContentContext("S_Views_SelectIfSaveForLaterOrProcessNow_SaveForLater"), false));
            add(new Option(new ValnoRa.Base.ButtonContentContext("S_Views_SelectIfSaveForLaterOrProcessNow_ProcessNow"), true));
        }

        protected override void SelectOption(object argument)
        {
            var viewNavigator = ViewNavigator;
            var viewState = viewNavigator.ViewState;

            // The option value is true for process now and false for save for later.
            viewState.ProcessOrderAtEnd = (bool)argument;
            viewState.IsSavingForLater=!viewState.ProcessOrderAtEnd;
            viewNavigator.ActivateNextView();
        }
    }
}
