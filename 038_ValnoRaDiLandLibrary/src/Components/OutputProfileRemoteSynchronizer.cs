/*
 * Output-profile job processor whose jobs for each profile are exactly the remote synchronization
 * jobs that profile returns.
 */
using System.Collections.Generic;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Components
{
    public class OutputProfileRemoteSynchronizer : OutputProfileJobProcessor
    {
        protected override IEnumerable<Job> GetJobs(OutputProfile outputProfile)
        {
            return outputProfile.GetRemoteSynchronizationJobs();
        }
    }
}
