using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Deletes the usage records (events, exceptions, sessions) already uploaded and older than the
    /// interval; those not uploaded yet are kept whatever their age.
    /// </summary>
    public class PurgeStatsJob : UnitOfWorkJob
    {
        private readonly TimeSpan interval;

        public PurgeStatsJob(TimeSpan interval)
        {
            this.interval = interval;
        }

        protected override void ExecuteIntoUnitOfWork(UnitOfWork uow)
        {
            DateTime limit = DateTime.Now - interval;
            var records = new List<StatsBase>();
            records.AddRange(new XPCollection<StatsEvent>(uow));
            records.AddRange(new XPCollection<StatsException>(uow));
            records.AddRange(new XPCollection<StatsUsageSession>(uow));
            records.Where(x => x.Uploaded && x.RegisteredOn < limit).ToList().ForEach(x => x.Delete());
        }
    }
}
