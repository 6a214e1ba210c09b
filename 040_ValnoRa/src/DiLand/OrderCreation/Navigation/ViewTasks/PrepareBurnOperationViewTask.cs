/*
 * Sets up the burn confirmation stage. After the order summary and end-user information, it adds
 * either the burn-to-folder steps or the disc-space and confirmation steps, then prints the
 * receipt. The same test picks the next task: CompleteBurnOperationViewTask or
 * BurnNextDiscViewTask.
 */
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using System.Linq;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    internal class PrepareBurnOperationViewTask : OrderViewTask
    {
        /// <summary>
        /// This is worked out on every read. When the storage directory setting is null or empty,
        /// each read opens and disposes a new XPO Session to query output profiles.
        /// </summary>
        private bool SupportsBurnToFolder
        {
            get
            {
                if (!string.IsNullOrEmpty(ValnoRa.DiLand.WindowsApp.DiLandApp.Core.Settings.BurnStorageDirectory))
                {
                    return true;
                }

                // controlla se esiste qualche profilo di output per burn to folder
                using (var session = new Session())
                {
                    if (DomainHelper.GetOutputProfiles(session).Any(x => x.SupportsDeviceBackupOnDisc))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public override void AddViewSteps(System.Action<ValnoRa.Base.WindowsApp.Navigation.ViewStep<OrderViewState>> @add)
        {
            @add(new OrderSummaryViewStep(false));
            @add(new EndUserInformationViewStep(true, true));

            if (this.SupportsBurnToFolder)
            {
                @add(new PrepareBurnToFolderViewStep());
                @add(new BurnToFolderViewStep());
            }
            else
            {
                @add(new BurnSpaceNotificationViewStep());
                @add(new BurnProcessConfirmationViewStep());
            }

            @add(new BurnOrderProcessingPrintOrderSummaryReceiptViewStep());
        }

        public override ViewTask<OrderViewState> GetNextViewTask()
        {
            // The property is evaluated again here, so the result can differ from the one used in
            // AddViewSteps if settings or profiles changed in between.
            if (this.SupportsBurnToFolder)
            {
                return new CompleteBurnOperationViewTask();
            }
            else
            {
                return new BurnNextDiscViewTask();
            }
        }
    }
}
