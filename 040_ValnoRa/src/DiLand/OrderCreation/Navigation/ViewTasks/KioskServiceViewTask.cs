/*
 * Runs kiosk service work. Products are updated, pending data is imported, high-resolution files
 * are downloaded, frames and backgrounds are prepared, and default output profile channels are set
 * on auto products. The service start and close steps then run. Control returns to whatever normal
 * flow task the view state holds.
 */
using System;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.Base.WindowsApp.Navigation;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class KioskServiceViewTask : OrderViewTask
    {
        public override void AddViewSteps(Action<ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>> add)
        {
            add(new ExecuteUpdateProductsViewStep());
            add(new ImportPendingDataViewStep());
            add(new DownloadDalvoVikHighResFilesViewStep());
            add(new PrepareProductFramesViewStep());
            add(new PrepareProductBackgroundsViewStep());

            add(new SetDefaultOutputProfileChannelsOnAutoProductsViewStep());

            // The service start and close steps come last, after all data preparation is queued.
            add(new StartingKioskServiceViewStep());
            add(new CloseKisServicesViewStep(true));
        }

        public override ValnoRa.Base.WindowsApp.Navigation.ViewTask<OrderViewState> GetNextViewTask()
        {
            return this.ViewState.NormalFlowViewTask;
        }
    }
}
