/*
 * A view task with a single step that releases a DiLand web order using a barcode, typed on
 * OrderViewState.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    using ValnoRa.Base.WindowsApp.Navigation;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
    using System;

    class ReleaseDiLandWebOrderUsingBarcodeViewTask : OrderViewTask
    {
        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {
            add(new ReleaseDiLandWebOrderUsingBarcodeViewStep());
        }
    }
}
