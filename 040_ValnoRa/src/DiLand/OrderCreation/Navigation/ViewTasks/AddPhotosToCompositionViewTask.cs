/*
 * Builds the step sequence for adding photos to a composition, handing each step to the add
 * callback in the listed order. Acquisition steps come first: copying photos, stopping order
 * workers, removing media and WIA devices, choosing a source and starting its session. Photos are
 * then selected for editing, the product is assigned and order lines are created.
 */
using System;
using System.Windows.Controls;
using ValnoRa.Base.Controls;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	public class AddPhotosToCompositionViewTask : OrderViewTask
	{
		public AddPhotosToCompositionViewTask ()
		{
		}

		public override void AddViewSteps (Action<ViewStep<OrderViewState>> add)
		{
			add(new CopyPhotosViewStep());
			add(new StoppingOrderWorkersViewStep());
			add(new RemoveRemovableMediaViewStep(null, false));
			add(new RemoveWiaDeviceViewStep());
			add(new SelectPhotoSourceViewStep(false));
			add(new BeginPhotoSourceSessionViewStep());
			add(new SelectPhotosViewStep(PhotoPreviewMode.Editing));
			add (new SetProductToSelectedPhotosViewStep ());
			// Comes after the product step, so the new lines are built from photos that already
			// carry a product.
			add (new CreateOrderLinesViewStep (false));
		}

		/// <summary>
		/// When it ends, the composition editor that started it is shown again, with the added photos.
		/// </summary>
		public override ViewStepPosition GetPreviousViewTaskPosition ()
		{
			return ViewStepPosition.BeforeFirst;
		}
	}
}
