/*
 * Sets up a print product order in this sequence: paper type and ID photo card graphic, then photo
 * source selection only if no photos are loaded yet, then photo selection and framing, then the
 * fit-or-fill choice and its warning. Finally the product is assigned to the chosen photos and the
 * photos are sorted, and EditPhotosViewTask follows.
 */
using System;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.Base.Controls;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class NewOrderWithPrintProductViewTask : OrderViewTask
    {
        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {
            add(new SelectPaperTypeViewStep());
            add(new SelectIDPhotoCardGraphicViewStep());

            // HasPhotosLoaded is read when the steps are built. With photos already loaded, the
            // flow goes straight to photo selection.
            if (!ViewState.HasPhotosLoaded)
            {
                add(new SelectPhotoSourceViewStep(false));
                CommonViewSteps.AddSelectPhotoSourceCategoryGoindBackViewSteps(add);
            }

            add(new SelectPhotosViewStep(PhotoPreviewMode.Original));
            add(new SelectProductFrameViewStep());

            //Fit or Fill?
            add(new SelectFitOrFillViewStep());
            add(new FitOrFillImagesWarningViewStep());

            add(new SetProductToSelectedPhotosViewStep());
            add(new AutoSortPhotosViewStep());
            add(new SortPhotosViewStep());
        }
        
        public override ViewTask<OrderViewState> GetNextViewTask()
        {
           return new EditPhotosViewTask();
        }
    }
}
