/*
 * Queues a data import run, then hands control to the kiosk main task. For each output profile
 * that offers a local product update job, that job runs first. Products are then updated, pending
 * data is imported, frames and backgrounds are prepared and the order is reset. A confirmation
 * message closes the run.
 */
using System;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class ImportDataFromOutputProfilesViewTask : OrderViewTask
    {
        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {
            Session outerSession = new Session();

            foreach (var profile in outerSession.GetOutputProfiles())
            {
                var job = profile.GetUpdateLocalProductsJob();
                // Profiles that return no update job add no step, so with no such profile the run
                // starts with the product update.
                if (job != null)
                {
                    add(new ExecuteArgJobViewStep(null, job, true));
                }
            }

            add(new ExecuteUpdateProductsViewStep());

            add(new ImportPendingDataViewStep());

            add(new PrepareProductFramesViewStep());

            add(new PrepareProductBackgroundsViewStep());

            add(new OrderResettingViewStep());

            // TimeSpan(0, 0, 10) is hours, minutes and seconds, so the message is given ten
            // seconds.
            add(new FinalMessageViewStep("S_Views_Messages_DataImported", new TimeSpan(0, 0, 10)));
        }

        public override ValnoRa.Base.WindowsApp.Navigation.ViewTask<OrderViewState> GetNextViewTask()
        {
            return new KioskMainViewTask();
        }
    }
}
