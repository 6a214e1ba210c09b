/*
 * Registers a single step that releases a Solnovex order using a barcode alone; the task adds
 * nothing else.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    internal class ReleaseSolnovexOrderUsingBarcodeViewTask : OrderViewTask
    {
        public override void AddViewSteps(System.Action<ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>> @add)
        {
            @add(new ReleaseSolnovexOrderUsingBarcodeViewStep());
        }
    }
}
