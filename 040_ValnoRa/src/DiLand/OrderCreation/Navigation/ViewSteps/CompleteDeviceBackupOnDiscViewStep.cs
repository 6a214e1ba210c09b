/*
 * When the view state asks for a device backup, copies the removable media directory into the
 * order's device backup directory as a job. A cancel first shows the order view's wait display.
 * The cancel is then handed to the base class on a pool thread. Once cancelled, the backup
 * directory is deleted.
 */
using System.Windows.Media.Imaging;

using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Workers;
using ValnoRa.Base.WindowsApp;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class CompleteDeviceBackupOnDiscViewStep : ExecuteJobViewStep
    {

        public CompleteDeviceBackupOnDiscViewStep()
        {
        }

        public override ExecuteJobViewCancelJobStrategy CancelJobStrategy
        {
            get
            {
                // permette lo stop del job
                return ExecuteJobViewCancelJobStrategy.Continue;
            }
        }

        public override void OnAfterCancel()
        {
            OrderViewState state = ViewNavigator.ViewState;
            // The directory removed here is the same target GetJob copies into, so a cancelled
            // copy leaves no partial backup on the order.
            state.Order.DeviceBackupDirectory.SafeDelete();
        }

        public override void OnCancel(Job job)
        {
            WindowsUtils.FindAncestor<IOrderView>(View).DisplayWait();
            // base.OnCancel runs on a thread-pool thread rather than the caller's, and only after
            // a 200 ms pause that follows the wait display request.
            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
            {
                System.Threading.Thread.Sleep(200);
                base.OnCancel(job);
            });
        }

        protected override bool Display()
        {
            OrderViewState state = ViewNavigator.ViewState;
            bool doBackup = state.DoDeviceBackup;
            // When DoDeviceBackup is false the step is skipped and no copy job is created.
            return doBackup;
        }

        protected override BitmapSource GetImage()
        {
            return GetImageHelper.GetImage("Jobs", "CopyPhotos.png");
        }

        protected override Job GetJob()
        {
            // Source is RemovableMediaDirectory and target is the order's DeviceBackupDirectory;
            // both are read from the view state at the moment the job is built.
            return new CopyDirectoryContentToBurnJob(ViewNavigator.ViewState.RemovableMediaDirectory, ViewNavigator.ViewState.Order.DeviceBackupDirectory);
        }

        protected override string GetMessage()
        {
            return "S_Views_CompleteDeviceBackupOnDiscView_Message";
        }
    }
}
