/*
 * For every stored output profile, loaded in a new unit of work, this asks a subclass for that
 * profile's jobs and passes them to Enqueue. Subclasses only choose which jobs each profile
 * yields.
 */
using System.Collections.Generic;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Components
{
    public abstract class OutputProfileJobProcessor : JobProcessor
    {
        public void WakeUp()
        {
            using (UnitOfWork session = new UnitOfWork())
            {
                foreach (OutputProfile outputProfile in new XPCollection<OutputProfile>(session))
                {
                    IEnumerable<Job> outputProfileJobs = GetJobs(outputProfile);
                    Enqueue(outputProfileJobs);
                }
            }
        }

        /// <summary>
        /// Called once for each profile during WakeUp and may yield no jobs at all.
        /// </summary>
        protected abstract IEnumerable<Job> GetJobs(OutputProfile outputProfile);
    }

    public class OrderTransferer : OutputProfileJobProcessor
    {
        protected override IEnumerable<Job> GetJobs(OutputProfile outputProfile)
        {
            Job outputProfileJob = outputProfile.GetOrderTransfererJob();
            // A profile without an order-transfer job gives an empty sequence, not null.
            if (outputProfileJob != null) yield return outputProfileJob;
        }
    }
}
