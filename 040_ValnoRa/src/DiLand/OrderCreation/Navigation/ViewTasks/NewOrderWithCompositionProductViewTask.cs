/*
 * Lays out the full step sequence for an order built around a composition product, then hands over
 * to CompleteOrderViewTask. Two constructor flags shape the middle of the sequence. When use is
 * true, the whole photo selection and editing block is replaced by
 * SetProductToPhotosForComposition. loadPhotos matters only when use is false, and it adds photo
 * source selection ahead of photo selection. Other steps depend on switches read while the list is
 * built: the AlviVik system setting, the FaceMatic and CalendarStyles features, the default fixed
 * image commands and ViewState.DisplayPreviewCompositionView.
 */
using System;
using System.Linq;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.Base.Controls;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class NewOrderWithCompositionProductViewTask : OrderViewTask
    {
        /// <summary>
        /// Read only when use is false. When true, photo source selection and the shared
        /// source-category steps come before photo selection.
        /// </summary>
        private readonly bool loadPhotos;
        /// <summary>
        /// When true, the photo selection and editing block is skipped and a single
        /// SetProductToPhotosForComposition step takes its place.
        /// </summary>
        private readonly bool use;

        public NewOrderWithCompositionProductViewTask(bool use, bool loadPhotos)
        {
            this.use = use;
            this.loadPhotos = loadPhotos;
        }

        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {
            add(new SelectPaperTypeViewStep());
            add(new SelectQuickBookThemeViewStep());
            add(new SelectIDPhotoCardGraphicViewStep());
            add(new SelectBackgroundViewStep());
            add(new SelectProductSizeViewStep());
            add(new SelectProductColorViewStep());
            add(new AskForGalvorioOrderTypeViewStep());
           
            if(use)
            {
                add(new SetProductToPhotosForComposition());
            }
            else
            {
                if (loadPhotos)
                {
                    add(new SelectPhotoSourceViewStep(false));
                    CommonViewSteps.AddSelectPhotoSourceCategoryGoindBackViewSteps(add);
                }
                add(new SelectPhotosViewStep(PhotoPreviewMode.Original));
                add(new SelectProductFrameViewStep());
                // These are second instances of two step types already added at the top. This time
                // IsBeforePhotoSelection is false, and they sit after photo selection.
                add(new SelectIDPhotoCardGraphicViewStep { IsBeforePhotoSelection = false });
                add(new SelectBackgroundViewStep { IsBeforePhotoSelection = false });

                //ONLY for easy print
                add(new SelectEasyPrintProductColorViewStep());
                add(new SelectEasyPrintProductSizeViewStep());
                add(new SelectEasyPrintProductGraphicsViewStep());
                add(new SelectEasyPrintProductPaperViewStep());

                add(new SelectMultiPageGadgetProductThemeViewStep());

                add(new SelectDalvoVikFlexyThemeViewStep());
                add(new SelectDalvoVikFlexyGraphicViewStep());

                add(new SelectDalvoVikThemeViewStep());
                add(new SelectDalvoVikGraphicViewStep());

                // AlviVik systems get their own photo preparation and selection steps. Other
                // systems get the international passport photo parameter steps instead.
                if (DiLandApp.Core.SystemSettings.IsAlviVik)
                {
                    add(new AlviVikPrepareSelectedPhotos());
                    add(new AlviVikSelectPhotosViewStep());
                }
                else
                {
                    add(new SelectInternationalPassportPhotosParamsViewStep());
                    add(new SelectInternationalPassportPhotosAllCountriesParamsViewStep());
                }

                add(new SetProductToSelectedPhotosViewStep());
                add(new AutoSortPhotosViewStep());
                add(new SortPhotosViewStep());
                add(new ApplyEasyPrintProductCropSizeOnPhotosViewStep(true));

                add(new ApplyMultiPageGadgetProductThemeFrameViewStep(true));

                // File copying and reduced-file generation are added here only when at least one
                // default fixed image command exists. With zero commands, these steps appear only
                // in the final section.
                if (DiLandApp.Core.GetDefaultFixedImageCommands().Count > 0)
                {
                    add(new CopyAllFilesBeforePreviewViewStep());
                    add(new GenerateReducedFilesViewStep(null));
                }

                add(new PrepareBioViewStep());
                add(new BioResultViewStep());

                // Face reading and face-based cropping are added only with the FaceMatic feature,
                // after the bio steps and before composition editing.
                if (DiLandApp.Core.Features.FaceMatic)
                {
                    add(new ReadFacesViewStep());
                    add(new ApplyCropUsingFaceMaticViewStep());
                }

                if (DiLandApp.Core.SystemSettings.IsAlviVik)
                {
                    add(new AlviVikManualIDEditCompositionPhotosViewStep(null));
                }

                add(new EditCompositionPhotosDuringWorkflowViewStep());
            }

            // From here on, steps are added whatever the value of use.
            add(new InsertGalvorioTextToAddViewStep());
            add(new SelectCalendarParamsViewStep());
            add(new SelectPhotoAlbumCoverViewStep());
            add(new SelectPhotoAlbumBackgroundViewStep());

            add(new SelectProductCoverViewStep());
            add(new SelectCoverBackgroundViewStep());

            add(new SelectLayoutViewStep());
            add(new SelectNumberOfPagesViewStep());
            add(new SelectQuickBookNumberOfPagesViewStep());

            add(new ShowProductsWithSlitterDisclaimerViewStep());
            add(new SelectPhotoBookCoverPhotoViewStep());
            add(new ApplyPhotoBookCoverPhotoViewStep());
            add(new EditCoverPhotosViewStep());
            add(new InsertPhotoBookTitleViewStep());

            add(new SelectCompositionCreationModeViewStep());
            add(new InsertProductSingleTextViewStep());

            add(new SelectPreparationModeViewStep());


            if (DiLandApp.Core.Features.CalendarStyles)
            {
                add(new SelectCalendarStyleViewStep());
                add(new SelectCalendarMonthStyleViewStep());
            }

            add(new SelectPictureplixProductStyleViewSteps());
            add(new SelectPictureplixProductFormatViewSteps());
            add(new TypeEmailForPictureplicProductViewStep());

            add(new SelectEventNumberingFolderViewStep());

           

            // --- FINAL STEPS

            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            {
                // On AlviVik systems the four final preparation jobs are grouped into one
                // ExecuteMultiJobsViewStep. Each time the lambda is invoked, it builds a new list
                // of new step instances.
                add(new ExecuteMultiJobsViewStep(() => new ExecuteJobViewStep[]
                {
                    new CreateOrderLinesViewStep(false),
                    new PreparePagesViewStep(), 
                    new CopyAllFilesBeforePreviewViewStep(),
                    new GenerateReducedFilesViewStep(null),
                }.ToList()));
             
            }
            else
            {
                // Other systems add the same jobs as separate steps. The ID photo card graphic
                // preview and raw image creation go between order line creation and page
                // preparation.
                add(new CreateOrderLinesViewStep(false));
                add(new IDPhotoCardGraphicPreviewViewStep());
                add(new CreateIDPhotoCardGraphicRawImageViewStep());

                add(new PreparePagesViewStep());
                add(new CopyAllFilesBeforePreviewViewStep());
                add(new GenerateReducedFilesViewStep(null));
            }

            // ViewState is read while the list is built, so the choice between the preview step
            // and the flexy editor reflects its value at the time AddViewSteps runs.
            if (ViewState.DisplayPreviewCompositionView)
            {
                add(new PreviewCompositionViewStep());
            }
            else
            {
                add(new FlexyCompositionEditorViewStep());
            }

            add(new AskForSelectTextureViewStep());
            add(new SelectTextureViewStep());
        }

        /// <summary>
        /// Every path through this task, whatever the flags, continues with CompleteOrderViewTask.
        /// </summary>
        public override ViewTask<OrderViewState> GetNextViewTask()
        {
            return new CompleteOrderViewTask();
        }
    }
}
