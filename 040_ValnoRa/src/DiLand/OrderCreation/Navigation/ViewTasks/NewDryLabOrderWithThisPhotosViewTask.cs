/*
 * Registers the flow that starts a new dry-lab order from the photos of an existing order, whose
 * key SetViewState stores. A session begins from those photos, and the photos are edited and
 * copied. Order lines are then created, workers stopped, and processing confirmed and performed,
 * before the order is reset and the tab closed.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class NewDryLabOrderWithThisPhotosViewTask : OrderViewTask
    {
        private readonly int orderKey;

        public NewDryLabOrderWithThisPhotosViewTask(int orderKey)
        {
            this.orderKey = orderKey;
        }

        public override void AddViewSteps(System.Action<ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>> @add)
        {
            // Unlike the other new-order tasks, no new-tab steps are added here; the list starts
            // with DummyViewStep.
            @add(new DummyViewStep());
            @add(new DryLabBeginOrderFromThisPhotosSessionViewStep());
            @add(new BeginPhotoSourceSessionViewStep());
            @add(new DryLabEditPhotosViewStep());
            @add(new CopyPhotosViewStep());
            @add(new CreateOrderLinesViewStep(true));
            @add(new StoppingOrderWorkersViewStep());
            @add(new EnteringProcessConfirmationViewStep());
            @add(new ProcessConfirmationViewStep());
            @add(new OrderProcessingViewStep());
            @add(new OrderResettingViewStep());
            @add(new ClosingTabViewStep());
        }

        public override ValnoRa.Base.WindowsApp.Navigation.ViewStepPosition GetPreviousViewTaskPosition()
        {
            return ValnoRa.Base.WindowsApp.Navigation.ViewStepPosition.UpOne;
        }

        public override void SetViewState()
        {
            base.SetViewState();
            base.ViewState.OrderKey = this.orderKey;
        }
    }
}
