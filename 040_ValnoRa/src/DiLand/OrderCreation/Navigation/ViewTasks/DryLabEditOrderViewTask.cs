/*
 * Registers the steps for reopening a dry-lab order. A new tab opens, the order and photo-source
 * sessions begin, photos are edited, and quantities are reset for the given line. Order lines are
 * then recreated and the order processed before the state is reset and the tab closed. Both keys
 * reach the steps only through SetViewState.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class DryLabEditOrderViewTask : OrderViewTask
    {
        private readonly int orderKey;
        private readonly int orderLineKey;

        public DryLabEditOrderViewTask(int orderKey, int orderLineKey)
        {
            this.orderKey = orderKey;
            this.orderLineKey = orderLineKey;
        }

        public override void AddViewSteps(System.Action<ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>> @add)
        {
            CommonViewSteps.AddNewTabViewSteps(@add, null);
            @add(new DryLabBeginOrderSessionViewStep());
            @add(new BeginPhotoSourceSessionViewStep());
            @add(new DryLabEditPhotosViewStep());
            @add(new ResetQuantitiesViewStep(orderLineKey));
            @add(new CreateOrderLinesViewStep(true));
            @add(new OrderProcessingViewStep());
            @add(new StateResettingViewStep());
            @add(new ClosingTabViewStep());
        }

        public override void SetViewState()
        {
            base.SetViewState();
            base.ViewState.OrderKey = this.orderKey;
            // Only a positive line key is stored. With zero or a negative key, OrderLineKey keeps
            // whatever base.SetViewState left.
            if (this.orderLineKey > 0)
            {
                base.ViewState.OrderLineKey = this.orderLineKey;
            }
        }
    }
}
