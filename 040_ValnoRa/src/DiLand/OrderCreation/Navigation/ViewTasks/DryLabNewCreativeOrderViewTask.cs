/*
 * Registers the start of a new creative dry-lab order: a new tab, paper media type selection, then
 * product selection that skips the prints product. SetViewState turns off output profile volume
 * checks and copies the language from the core settings.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class DryLabNewCreativeOrderViewTask : OrderViewTask
    {
        public bool EventNumbering { get; set; }

        public override void AddViewSteps(System.Action<ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>> @add)
        {
            CommonViewSteps.AddNewTabViewSteps(@add, null);
            @add(new SelectPaperMediaTypeViewStep());

            // Both branches build the same step. EventNumbering only decides whether the step's
            // own EventNumbering flag is switched on.
            if (this.EventNumbering)
            {
                @add(new SelectProductViewStep(SelectProductMode.SkipPrintsProduct, true) { EventNumbering = true});
            }
            else
            {
                @add(new SelectProductViewStep(SelectProductMode.SkipPrintsProduct, true));
            }
        }

        public override void SetViewState()
        {
            base.SetViewState();
            base.ViewState.VerifyOutputProfileVolume = false;
            base.ViewState.Language = DiLandApp.Core.Settings.Language;
        }
    }
}
