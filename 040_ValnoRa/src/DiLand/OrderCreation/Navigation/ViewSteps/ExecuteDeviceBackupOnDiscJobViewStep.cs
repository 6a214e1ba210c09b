/*
 * Builds a disc backup job for the order when the order has a device backup directory or asks for
 * a disc backup. Display does this work and caches the job, so it must run before GetJob, which
 * only returns the cached value.
 */
using System.Linq;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.Jobs;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class ExecuteDeviceBackupOnDiscJobViewStep : ExecuteJobViewStep
    {
        private Job jobToExecute;
        
        protected override bool IgnoreExceptions
        {
            get
            {
                return true;
            }
        }
        
        protected override bool Display()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            var order = viewState.Order;
            // Cleared on every call so a job built for an earlier order is never returned.
            jobToExecute = null;
            if (order.DeviceBackupDirectory.HasContent() || order.GetDeviceBackupOnDisc)
            {
                // uso una nuova unit of work perchè da questo momento posso salvare nel db
                var uow = new UnitOfWork();
                // The order is reloaded by Oid into the new unit of work, so the job is built from
                // that session's copy.
                var currentOrder = uow.GetObjectByKey<Order>(order.Oid);

                var ops = DomainHelper.GetOutputProfiles(uow);
                // Only the first output profile that supports disc backup is used; with none, no
                // job is built and Display is false.
                var op = ops.FirstOrDefault(x => x.SupportsDeviceBackupOnDisc);
                if (op != null)
                    jobToExecute = op.GetDeviceBackupOnDiscJob(currentOrder);
            }
            return jobToExecute != null;
        }

        protected override Job GetJob()
        {
            return jobToExecute;
        }
    }
}
