/*
 * Builds the steps for adding photos to the cart. Current photos are confirmed and order-line
 * parameters are reset before anything else. Source cleanup steps run only for a new source. Paper
 * media type and product selection always follow, and photo editing comes next.
 */
using System;
using System.Windows.Controls;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	public class AddToCartViewTask : OrderViewTask
	{
		private readonly SelectProductMode mode;
		private bool fromNewSource;

        /// <summary>
        /// With the defaults, an instance adds no source cleanup steps and selects products in
        /// SkipPrintsProduct mode.
        /// </summary>
        public AddToCartViewTask(bool fromNewSource = false, SelectProductMode mode = SelectProductMode.SkipPrintsProduct)
		{
			this.fromNewSource = fromNewSource;
			this.mode = mode;
		}

		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			add(new ConfirmCurrentPhotosViewStep());
			add(new ResetOrderLineViewStateParamsViewStep());

			// True adds the copy, worker-stop and media-removal steps before paper and product
			// selection.
			if (fromNewSource)
			{
				add(new CopyPhotosViewStep());	
				add(new StoppingOrderWorkersViewStep());
				add(new RemoveRemovableMediaViewStep(null, true));
				add(new RemoveWiaDeviceViewStep());
			}

			add(new SelectPaperMediaTypeViewStep());
			add(new SelectProductViewStep(mode, true));
		}

		public override ViewTask<OrderViewState> GetNextViewTask()
		{
			return new EditPhotosViewTask();
		}
	}
}
