using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Drops the order being created: it is trashed and its folder deleted. An order reopened from
    /// the saved ones (DeleteOrderFolderOnCancelOrder false) stays as it was.
    /// </summary>
    internal class OrderCancellingViewStep : ExecuteRelayJobViewStep
    {
        public OrderCancellingViewStep()
        {
            DisplayHeaderBar = false;
            DisplayButtonBar = false;
        }

        protected override void OnExecute()
        {
            OrderViewState state = ViewNavigator.ViewState;
            if (state.Order != null && state.DeleteOrderFolderOnCancelOrder)
            {
                state.Order.Status = OrderStatus.Trashed;
                state.UnitOfWork.CommitChanges();
                state.Order.Directory.SafeDelete();
            }
        }
    }
}
