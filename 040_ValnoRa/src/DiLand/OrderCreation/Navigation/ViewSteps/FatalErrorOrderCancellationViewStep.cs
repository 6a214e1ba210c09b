namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Tells the customer that the order was cancelled after an error; closing goes on with the
    /// task that failed.
    /// </summary>
    internal class FatalErrorOrderCancellationViewStep : NextOperationViewStep
    {
        protected override string GetMessage()
        {
            return "S_Views_FatalErrorOrderCancellation_Message";
        }
    }
}
