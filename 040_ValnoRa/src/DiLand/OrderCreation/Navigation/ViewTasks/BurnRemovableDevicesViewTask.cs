/*
 * Registers the steps for burning the contents of removable media. They run from the demo check
 * and source selection, through copying the media content and releasing the media and any WIA
 * device, to asking for more media and creating the priced burn order lines.
 * PrepareBurnOperationViewTask follows this task.
 */
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    internal class BurnRemovableDevicesViewTask : OrderViewTask
    {
        public override void AddViewSteps(System.Action<ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>> @add)
        {
            @add(new CheckForDemoViewStep());
            @add(new SelectPhotoSourceViewStep(true));
            @add(new CopyRemovableMediaContentViewStep());
            @add(new RemoveRemovableMediaViewStep(null, true));
            @add(new RemoveWiaDeviceViewStep());
            @add(new AskForNewRemovableMediaToBurnViewStep());
            // The price is read through base.ViewState.UnitOfWork while the list is being built,
            // so ViewState must already be set when AddViewSteps is called.
            @add(new CreateBurnOrderLinesViewStep(LocManager.GetString("S_Buttons_BurnRemovableDevices"), Settings.GetSettings(base.ViewState.UnitOfWork).BurnRemovableDevicesProductPrice));
        }

        public override ViewTask<OrderViewState> GetNextViewTask()
        {
            return new PrepareBurnOperationViewTask();
        }
    }
}
