/*
 * Runs a DownloadDalvoVikHighResFilesJob as a job step, shown only when the DalvoVik directory
 * holds the configuration file. Cancelling uses the Continue strategy, and exceptions from the job
 * are ignored. A cancel first shows the order view's wait message, then hands the real cancel to
 * the base class from a thread-pool thread.
 */
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System.Threading;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    sealed class DownloadDalvoVikHighResFilesViewStep : ExecuteJobViewStep
    {
        public override ExecuteJobViewCancelJobStrategy CancelJobStrategy
        {
            get
            {
                return ExecuteJobViewCancelJobStrategy.Continue;
            }
        }

        protected override bool IgnoreExceptions
        {
            get
            {
                return true;
            }
        }

        public override void OnCancel(Job job)
        {
            // Con questo piccolo trucco visiviamo il messaggio di attesa
            this.View.FindAncestor<IOrderView>().DisplayWait();

            // The base cancel runs on a pool thread after 200 ms, so the UI thread is free to
            // render the wait message before cancellation starts.
            ThreadPool.QueueUserWorkItem(state =>
            {
                System.Threading.Thread.Sleep(200);
                base.OnCancel(job);
            });
        }

        protected override bool Display()
        {
            // Shown only when the Lanrenex.xml configuration file exists in the DalvoVik directory.
            return DiLandRepository.Current.DalvoVikDirectory.GetChildFile("Lanrenex.xml").Exists;
        }

        protected override Job GetJob()
        {
            return new DownloadDalvoVikHighResFilesJob();
        }

        protected override string GetMessage()
        {
            // A localization key, resolved to text elsewhere, like the other S_Views_ keys.
            return "S_Views_DownloadDalvoVikConfiguration_Message";
        }
    }
}
