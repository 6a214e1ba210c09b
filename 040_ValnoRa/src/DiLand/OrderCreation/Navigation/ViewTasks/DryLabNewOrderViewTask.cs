/*
 * Registers the full new dry-lab order flow for a given photo source. A new tab opens, and the
 * view state is set. Then come the source's own steps, a source session that may use the default
 * product, category back-navigation, photo editing and copying, order line creation and stopping
 * of workers. A receipt question depends on the print and email settings. Processing is followed,
 * when email receipts are on, by the email steps, and then by order reset and tab close.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class DryLabNewOrderViewTask : OrderViewTask
    {
        private readonly PhotoSource source;

        public DryLabNewOrderViewTask(PhotoSource source)
        {
            this.source = source;
        }

        public override void AddViewSteps(System.Action<ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>> @add)
        {
            CommonViewSteps.AddNewTabViewSteps(@add, null);
            
            // This wraps SetViewState in a step, so the source, its mode and the volume flag are
            // applied at this point of the sequence, right after the new-tab steps.
            @add(new SetViewStateViewStep(state => SetViewState()));
            foreach (var viewStep in source.GetViewSteps())
            {
                @add(viewStep);
            }

            @add(new BeginPhotoSourceSessionViewStep() { CanUseDefaultProduct = true });
            CommonViewSteps.AddSelectPhotoSourceCategoryGoindBackViewSteps(@add);
            @add(new DryLabEditPhotosViewStep());
            @add(new CopyPhotosViewStep());
            @add(new CreateOrderLinesViewStep(true));
            @add(new StoppingOrderWorkersViewStep());

            // With both print and email receipts on, the receipt type is asked. With email only,
            // AskForSendReceiptByEmailViewStep is added instead. With email off, no receipt step
            // is added, even if PrintReceipt is true.
            if (DiLandApp.Core.Settings.PrintReceipt && DiLandApp.Core.Settings.SendReceiptByEmail)
            {
                @add(new AskForReceiptTypeViewStep());
            }
            else if (DiLandApp.Core.Settings.SendReceiptByEmail)
            {
                @add(new AskForSendReceiptByEmailViewStep());
            }

            @add(new OrderProcessingViewStep());

            // These steps depend only on SendReceiptByEmail, not on which receipt question was
            // added above.
            if (DiLandApp.Core.Settings.SendReceiptByEmail)
            {
                @add(new SaveEmailBodyForSendReceiptByEmailViewStep());
                @add(new TypeEmailForSendSendReceiptByEmailViewStep());
                @add(new PerformSendReceiptByEmailViewStep());
            }

            @add(new OrderResettingViewStep());
            @add(new ClosingTabViewStep());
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
