namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Card payment on the SumUp terminal. Stand-in: no SumUp terminal or service is reached from
    /// here, so no payment is ever reported and the order stays unpaid; the customer can only go
    /// back or cancel.
    /// </summary>
    public class SumUpProcessConfirmationView : NextOperationView
    {
        public SumUpProcessConfirmationView()
            : base(null, "S_Views_SumUpProcessConfirmation_Message", new NextOperationItem[0])
        {
        }
    }
}
