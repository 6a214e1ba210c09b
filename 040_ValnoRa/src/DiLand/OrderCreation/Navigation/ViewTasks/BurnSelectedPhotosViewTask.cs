/*
 * Registers the steps for burning a chosen subset of photos. After the demo check and source
 * selection, the user picks photos. These are copied into a burn temp directory under the
 * configured file-name pattern and then split into discs to burn. Workers are stopped, devices
 * released and source sessions updated before asking for more photos and creating the priced burn
 * order lines. PrepareBurnOperationViewTask follows.
 */
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Controls;
using DevExpress.Xpo;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    internal class BurnSelectedPhotosViewTask : OrderViewTask
    {
        public override void AddViewSteps(System.Action<ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>> @add)
        {
            @add(new CheckForDemoViewStep());
            // This passes false where the removable-devices burn task passes true to the same
            // step.
            @add(new SelectPhotoSourceViewStep(false));
            CommonViewSteps.AddSelectPhotoSourceCategoryGoindBackViewSteps(@add);
            // Quantities are locked for this selection, while photo rotation stays allowed.
            @add(new SelectPhotosViewStep(PhotoPreviewMode.Selection) { CanChangeQuantity = false, CanRotatePhotos = true });
            @add(new CopySelectedPhotosToBurnTempDirectoryViewStep(DiLandApp.Core.Settings.BurnSelectedPhotosFileNamePattern));
            @add(new CopyBurnTempDirectoryContentInDiscsToBurnViewStep());
            @add(new StoppingOrderWorkersViewStep());
            @add(new RemoveRemovableMediaViewStep(null, true));
            @add(new RemoveWiaDeviceViewStep());
            @add(new UpdatePreviousPhotoSourceSessionsViewStep());
            @add(new AskForNewPhotosToBurnViewStep());
            @add(new CreateBurnOrderLinesViewStep(LocManager.GetString("S_Buttons_BurnSelectedPhotos"), ValnoRa.DiLand.Library.Domain.Settings.GetSettings(base.ViewState.UnitOfWork).BurnSelectedPhotosProductPrice));
        }

        public override ViewTask<OrderViewState> GetNextViewTask()
        {
            return new PrepareBurnOperationViewTask();
        }
    }
}
