namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Starts a new tab's task from a clean view state (a new unit of work, no order, no photo
    /// source); unlike OrderResettingViewStep the history is kept.
    /// </summary>
    internal class StateResettingViewStep : ExecuteRelayJobViewStep
    {
        public StateResettingViewStep()
        {
            DisplayHeaderBar = false;
            DisplayButtonBar = false;
        }

        protected override void OnExecute()
        {
            ViewNavigator.ViewState.Reset();
        }
    }
}
