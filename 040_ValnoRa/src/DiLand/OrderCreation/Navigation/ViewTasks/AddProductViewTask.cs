/*
 * Builds the steps for adding another product to the order, switching how photos are obtained on
 * the stored AddPhotosMode. Every path confirms the current photos first, then selects photos for
 * editing and sets the product on them. On non-Qualanex systems the product, paper, card graphic,
 * frame and fit or fill pages come in between. When the steps finish, photo editing follows.
 */
using System;
using System.Windows.Controls;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.Base.Controls;
using ValnoRa.DiLand.WindowsApp;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	public class AddProductViewTask : OrderViewTask
	{
		/// <summary>
		/// Fixed when the task is constructed; it decides which source-acquisition steps
		/// AddViewSteps adds.
		/// </summary>
		private readonly AddPhotosMode addPhotosMode;

		public AddProductViewTask(AddPhotosMode addPhotosMode)
		{
			this.addPhotosMode = addPhotosMode;
		}

		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			add(new ConfirmCurrentPhotosViewStep());

			// The enum's zero value takes the full path, from copying photos through starting a
			// source session. Mode values not tested here add no acquisition steps at all.
			if (addPhotosMode == 0)
			{
				add(new CopyPhotosViewStep());	
				add(new StoppingOrderWorkersViewStep());
				add(new RemoveRemovableMediaViewStep(null, true));
				add(new RemoveWiaDeviceViewStep());
				add(new CloseKisServicesViewStep(false));
				add(new SelectPhotoSourceViewStep(false));
				add(new BeginPhotoSourceSessionViewStep());
			}
			else if (addPhotosMode == AddPhotosMode.NewSocialNetworkAlbum)
			{
				add(new BeginPhotoSourceSessionViewStep());
			}
			else if (addPhotosMode == AddPhotosMode.NewEvent)
			{
				add(new SelectEventViewStep());
				add(new BeginPhotoSourceSessionViewStep());
			}

			add(new SelectPhotosViewStep(PhotoPreviewMode.Editing));
			
			// On Qualanex systems the product, paper, frame and fit or fill pages are skipped, so
			// the product must be set without them.
			if (!DiLandApp.Core.SystemSettings.IsQualanex)
            {
                add(new SelectProductViewStep(SelectProductMode.Continue, true));
                add(new SelectPaperTypeViewStep());
				add (new SelectIDPhotoCardGraphicViewStep ());
                add(new SelectProductFrameViewStep());
                add(new SelectFitOrFillViewStep ());
				add(new FitOrFillImagesWarningViewStep ());
            }
			
			// Added on every path, so the product is applied even when the selection pages were
			// skipped.
			add (new SetProductToSelectedPhotosViewStep ());
		}

		public override ViewTask<OrderViewState> GetNextViewTask()
		{
			return new EditPhotosViewTask();
		}
	}
}
