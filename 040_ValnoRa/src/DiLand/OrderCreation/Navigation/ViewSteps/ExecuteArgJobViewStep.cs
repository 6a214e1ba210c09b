/*
 * Runs a job that the caller builds, with its own message and exception policy. The base
 * ExecuteJobViewStep fetches the job through GetJob and its settings through the two overrides.
 */
using System.Windows;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ExecuteArgJobViewStep : ExecuteJobViewStep
    {
        private readonly bool ignoreExceptions;
        private readonly Job job;
        private readonly string message;

        /// <summary>
        /// The job is stored as given and returned unchanged by GetJob; the constructor does not
        /// check any of the values.
        /// </summary>
        public ExecuteArgJobViewStep(string message, Job job, bool ignoreExceptions)
        {
            this.message = message;
            this.job = job;
            this.ignoreExceptions = ignoreExceptions;
        }

        protected override bool IgnoreExceptions
        {
            get { return ignoreExceptions; }
        }

        protected override Job GetJob()
        {
            return job;
        }

        protected override string GetMessage()
        {
            // A null message falls back to the base step's message. An empty string is still
            // returned as is.
            if (message != null) return message;
            return base.GetMessage();
        }
    }
}
