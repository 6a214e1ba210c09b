/*
 * Stops order workers, closes Kis services, cancels and resets the order, then shows the
 * out-of-order step; unlike the cancel task it does not close the Kis order.
 */
#region

using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

#endregion

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    internal class GoOutOfOrderViewTask : OrderViewTask
    {
        public override void AddViewSteps(System.Action<ViewStep<OrderViewState>> add)
        {
            add(new StoppingOrderWorkersViewStep());
            add(new CloseKisServicesViewStep(false));
            add(new OrderCancellingViewStep());
            add(new OrderResettingViewStep());
            add(new OutOfOrderViewStep(true));
        }
    }
}
