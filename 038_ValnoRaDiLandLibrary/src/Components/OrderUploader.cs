using System;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Components
{
    /// <summary>
    /// Uploads the transfer orders: each wake-up queues every output profile's upload jobs for the
    /// orders transferable for at least the given delay.
    /// </summary>
    public class OrderUploader : Base.Jobs.JobProcessor
    {
        private readonly TimeSpan safeDelay;

        public OrderUploader(TimeSpan safeDelay)
        {
            this.safeDelay = safeDelay;
        }

        public void WakeUp()
        {
            using (var session = new Session())
            {
                foreach (var outputProfile in DomainHelper.GetOutputProfiles(session).Where(x => x.SupportsUploadProfiles))
                {
                    Enqueue(outputProfile.GetUploadOrdersJobs(safeDelay).ToList());
                }
            }
        }
    }
}
