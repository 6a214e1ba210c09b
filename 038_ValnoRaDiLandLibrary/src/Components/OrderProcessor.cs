using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Components
{
    /// <summary>
    /// Processes the envelopes of completed orders: each wake-up queues the new envelopes (Created
    /// to Queued) and hands every queued envelope not already waiting here to its output profile's
    /// process job.
    /// </summary>
    public class OrderProcessor : JobProcessor
    {
        private readonly HashSet<int> pendingEnvelopes = new HashSet<int>();

        public OrderProcessor()
        {
            CanWakeUp = true;
        }

        /// <summary>
        /// While false, wake-ups are ignored.
        /// </summary>
        public bool CanWakeUp { get; set; }

        public void WakeUp()
        {
            if (!CanWakeUp)
                return;
            var jobs = new List<Job>();
            using (var uow = new UnitOfWork())
            {
                var envelopes = new XPCollection<OrderEnvelope>(uow).Where(x => x.Order != null && x.Order.Status == OrderStatus.Completed
                    && (x.Status == OrderEnvelopeStatus.Created || x.Status == OrderEnvelopeStatus.Queued)).ToList();
                foreach (var envelope in envelopes)
                    envelope.Status = OrderEnvelopeStatus.Queued;
                uow.CommitChanges();
                lock (pendingEnvelopes)
                {
                    foreach (var envelope in envelopes.Where(x => pendingEnvelopes.Add(x.Oid)))
                    {
                        int oid = envelope.Oid;
                        var job = envelope.OutputProfile.GetProcessJob(oid);
                        job.Executed += (sender, e) => { lock (pendingEnvelopes) pendingEnvelopes.Remove(oid); };
                        jobs.Add(job);
                    }
                }
            }
            Enqueue(jobs);
        }
    }
}
