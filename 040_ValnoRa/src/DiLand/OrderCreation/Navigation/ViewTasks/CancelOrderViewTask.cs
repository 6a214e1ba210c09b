/*
 * Builds the step sequence that ends an order. It stops order workers, closes the Kis order and
 * Kis services, and cancels and resets the order. It then returns ViewState.NormalFlowViewTask as
 * the next task. The reason given at construction is stored and read only when the steps are
 * added.
 */
#region

using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

#endregion

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    /// <summary>
    /// Handles the cancellation of an order.
    /// </summary>
    internal class CancelOrderViewTask : OrderViewTask
    {
        private readonly CancelOrderReason cancelOrderReason;

        public CancelOrderViewTask(CancelOrderReason cancelOrderReason)
        {
            this.cancelOrderReason = cancelOrderReason;
        }

        public override void AddViewSteps(System.Action<ViewStep<OrderViewState>> add)
        {
            add(new StoppingOrderWorkersViewStep());
            // Only the Cancelled reason adds removal of removable media and of the Wia device;
            // other reasons go straight to closing.
            if (cancelOrderReason == CancelOrderReason.Cancelled)
            {
                add(new RemoveRemovableMediaViewStep(null, true));
                add(new RemoveWiaDeviceViewStep());
            }
            add(new CloseKisOrderViewStep(false));
            add(new CloseKisServicesViewStep(false));
            add(new OrderCancellingViewStep());
            add(new OrderResettingViewStep());
        }

        public override ViewTask<OrderViewState> GetNextViewTask()
        {
            return ViewState.NormalFlowViewTask;
        }
    }
}
