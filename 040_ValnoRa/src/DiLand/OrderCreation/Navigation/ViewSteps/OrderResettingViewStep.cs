namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Ends the order's session: the view state starts again from scratch (a new unit of work, no
    /// order) and the history is cleared, so nothing can go back into the old order.
    /// </summary>
    internal class OrderResettingViewStep : ExecuteRelayJobViewStep
    {
        public OrderResettingViewStep()
        {
            DisplayHeaderBar = false;
            DisplayButtonBar = false;
        }

        protected override void OnExecute()
        {
            ViewNavigator.ViewState.Reset();
            ViewNavigator.ClearHistory();
        }
    }
}
