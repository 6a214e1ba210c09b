/*
 * Handles completed orders one at a time, so a failure on one order is logged and the remaining
 * orders are still processed.
 */
using System;
using System.Linq;

using DevExpress.Xpo;

using ValnoRa.Base.IO;

using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Removes completed, non-Solnovex orders past their interval, deleting each order's directory
    /// along with it.
    /// </summary>
    public class PurgeOrdersWhileRunningJob : UnitOfWorkJob
    {
        private readonly TimeSpan normalOrdersInterval;

        public PurgeOrdersWhileRunningJob(TimeSpan normalOrdersInterval)
        {
            this.normalOrdersInterval = normalOrdersInterval;
        }

        protected override void ExecuteIntoUnitOfWork(UnitOfWork uow)
        {
            // ToList takes a snapshot before any order is deleted.
            foreach (var order in DomainHelper.GetOrdersOlderThan(uow, OrderStatus.Completed, normalOrdersInterval).Where(x => !x.FromSolnovex).ToList())
            {
                try
                {
                    if (order.CanArchive())
                    {
                        // The directory is removed first; if either call throws, the error is
                        // logged and the loop moves on.
                        order.Directory.SafeDelete();
                        order.Delete();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }
    }
}
