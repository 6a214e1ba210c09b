/*
 * Registers the cancellation path for a dry-lab order: order workers are stopped first, then the
 * order is trashed and reset, and the tab is closed.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class CancelDryLabOrderViewTask : OrderViewTask
    {
        public override void AddViewSteps(System.Action<ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>> @add)
        {
            @add(new StoppingOrderWorkersViewStep());
            @add(new DryLabTrashOrderViewStep());
            @add(new OrderResettingViewStep());
            @add(new ClosingTabViewStep());
        }

        /// <summary>
        /// Going back from this task moves one level up.
        /// </summary>
        public override ValnoRa.Base.WindowsApp.Navigation.ViewStepPosition GetPreviousViewTaskPosition()
        {
            return ValnoRa.Base.WindowsApp.Navigation.ViewStepPosition.UpOne;
        }
    }
}
