namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Drops the photo loading and the jobs still queued for the order, so nothing reads the
    /// photo source while the order moves on, is cancelled or is reset.
    /// </summary>
    internal class StoppingOrderWorkersViewStep : ExecuteRelayJobViewStep
    {
        public StoppingOrderWorkersViewStep()
        {
            this.DisplayHeaderBar = false;
        }

        protected override void OnExecute()
        {
            OrderViewState state = this.ViewNavigator.ViewState;
            if (state.PhotoLoader != null)
            {
                state.PhotoLoader.ClearPendingOperations();
            }

            state.JobProcessor.ClearPendingOperations();
        }
    }
}
