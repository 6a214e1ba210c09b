/*
 * Deletes the event photo acquisitions that DomainHelper selects for the given interval, inside
 * the unit of work supplied by the base job.
 */
namespace ValnoRa.DiLand.Library.Jobs
{
    using DevExpress.Xpo;
    using ValnoRa.DiLand.Library.Domain;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    public class PurgeEventPhotoAcquisitionsJob : UnitOfWorkJob
    {
        private readonly TimeSpan interval;

        public PurgeEventPhotoAcquisitionsJob(TimeSpan interval)
        {
            this.interval = interval;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase"), SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        protected override void ExecuteIntoUnitOfWork(UnitOfWork uow)
        {
            // The objects are copied into a list first and deleted afterwards, so the query result
            // is not changed while it is being enumerated.
            List<XPBaseObject> list = new List<XPBaseObject>();
            foreach (EventPhotoAcquisition item in DomainHelper.GetEventPhotoAcquisitionsToPurge(uow, this.interval))
            {
                list.Add(item);
            }
            list.ForEach(delegate (XPBaseObject obj) {
                obj.Delete();
                return;
            });
        }
    }
}
