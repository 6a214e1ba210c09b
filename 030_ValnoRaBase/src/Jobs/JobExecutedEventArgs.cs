/*
 * Carries the finished job and its JobExecution outcome to Executed handlers. Both are fixed at
 * construction.
 */
using System;

namespace ValnoRa.Base.Jobs
{
    public class JobExecutedEventArgs : EventArgs
    {
        public JobExecutedEventArgs(Job job, JobExecution jobExecution)
        {
            this.Job = job;
            this.JobExecution = jobExecution;
        }

        #region proprieta'

        public Job Job { get; private set; }

        public JobExecution JobExecution { get; private set; }

        #endregion
    }
}
