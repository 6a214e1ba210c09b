/*
 * Registers the closing steps of a burn. The disc and any WIA device are released and services
 * closed, then the burn order is processed, the order reset, and the end-image and processed
 * screens shown.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    internal class CompleteBurnOperationViewTask : OrderViewTask
    {
        public override void AddViewSteps(System.Action<ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>> @add)
        {
            @add(new RemoveRemovableMediaViewStep(new PhotoSources.DiscRemovableMediaBehaviour(), true));
            @add(new RemoveWiaDeviceViewStep());
            @add(new CloseKisServicesViewStep(false));
            @add(new BurnOrderProcessingViewStep());
            @add(new OrderResettingViewStep());
            @add(new EndOrderImageViewStep());
            @add(new OrderProcessedViewStep());
        }
    }
}
