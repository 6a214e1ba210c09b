/*
 * Supplies the step sequence for adding photos to an order: choose a photo source, begin its
 * session, pick photos with digital preview, then create order lines, passed to the add callback
 * in that order.
 */
#region

using ValnoRa.Base.Controls;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

#endregion

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class AddPhotosViewTask : OrderViewTask
    {
        public override void AddViewSteps(System.Action<ViewStep<OrderViewState>> add)
        {
            add(new SelectPhotoSourceViewStep(false));
            add(new BeginPhotoSourceSessionViewStep());
            add(new SelectPhotosViewStep(PhotoPreviewMode.Digital));
            add(new CreateOrderLinesViewStep(false));
        }
    }
}
