using System;
using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Jobs
{
    /// <summary>
    /// Runs the given action, handing it the job so it can check for cancellation and report its
    /// progress.
    /// </summary>
    public class RelayExJob : Job
    {
        private readonly Action<RelayExJob> executeAction;

        public RelayExJob(Action<RelayExJob> executeAction)
        {
            this.executeAction = executeAction;
            Logger = LogManager.GetLogger(this, LoggerInformation.ErrorsOnly);
        }

        public override bool ProgressSupported
        {
            get { return true; }
        }

        public new void CheckStatus()
        {
            base.CheckStatus(true);
        }

        public new void ReportProgress(int progressValue, int progressMaximum)
        {
            base.ReportProgress(progressValue, progressMaximum);
        }

        protected override void OnExecute()
        {
            executeAction(this);
        }
    }
}
