/*
 * Relay job step that, when executed, runs an action supplied by the caller on the order view
 * state, so state changes can be placed as a step in a navigation sequence.
 */
using System;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;


namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SetViewStateViewStep : ExecuteRelayJobViewStep
    {
        /// <summary>
        /// The action is invoked on the current view state every time the step executes.
        /// </summary>
        private readonly Action<OrderViewState> action;

        public SetViewStateViewStep(Action<OrderViewState> action)
        {
            this.action = action;
        }

        protected override void OnExecute()
        {
            OrderViewState state = this.ViewNavigator.ViewState;
            this.action(state);
        }
    }
}
