/*
 * Registers the steps for adding photos from a given source to a dry-lab order. The source's own
 * steps come first, then a source session begins, the category back-navigation steps are added,
 * and photos are edited. SetViewState puts the source and its mode into the shared view state.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class DryLabAddPhotosViewTask : OrderViewTask
    {
        private readonly PhotoSource source;

        public DryLabAddPhotosViewTask(PhotoSource source)
        {
            this.source = source;
        }

        public override void AddViewSteps(System.Action<ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>> @add)
        {
            // The source supplies its steps in its own order; if it yields none, only the fixed
            // steps below are registered.
            foreach (var viewStep in source.GetViewSteps())
            {
                @add(viewStep);
            }

            @add(new BeginPhotoSourceSessionViewStep());
            CommonViewSteps.AddSelectPhotoSourceCategoryGoindBackViewSteps(@add);
            @add(new DryLabEditPhotosViewStep());
        }

        public override ValnoRa.Base.WindowsApp.Navigation.ViewStepPosition GetPreviousViewTaskPosition()
        {
            return ValnoRa.Base.WindowsApp.Navigation.ViewStepPosition.UpOne;
        }

        public override void SetViewState()
        {
            base.SetViewState();
            base.ViewState.PhotoSource = this.source;
            base.ViewState.PhotoSourceMode = source.GetPhotoSourceMode();
            base.ViewState.VerifyOutputProfileVolume = false;
        }
    }
}
