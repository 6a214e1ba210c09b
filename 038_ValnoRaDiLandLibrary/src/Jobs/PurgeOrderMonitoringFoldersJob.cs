/*
 * Calls PurgeArchive on every stored OrderMonitoringFolder within the UnitOfWork that
 * UnitOfWorkJob supplies, logging any folder's failure and continuing, so one failing folder does
 * not stop the others from being purged.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class PurgeOrderMonitoringFoldersJob : UnitOfWorkJob
    {
        protected override void ExecuteIntoUnitOfWork(UnitOfWork uow)
        {
            var monitoringFolders = new XPCollection<OrderMonitoringFolder>(uow);
            foreach (var monitoringFolder in monitoringFolders)
            {
                try
                {
                    monitoringFolder.PurgeArchive();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }
    }
}
