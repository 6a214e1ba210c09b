/*
 * Runs a job that sleeps one second at a time for the given number of seconds, reporting progress
 * after each second.
 */
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SleepViewStep : ExecuteJobViewStep
    {
        private readonly int seconds;

        public SleepViewStep(int seconds)
        {
            this.seconds = seconds;
        }

        protected override Job GetJob()
        {
            return new SleepJob(this.seconds);
        }

        #region Classes

        class SleepJob : Job
        {
            int seconds;

            public SleepJob(int seconds)
            {
                this.seconds = seconds;
            }

            public override bool ProgressSupported
            {
                get
                {
                    return true;
                }
            }

            protected override void OnExecute()
            {
                // Example: seconds 3 reports 0/3, 1/3, 2/3, so the last report is one short of the
                // total; zero or negative seconds returns at once with no report.
                for (int i = 0; i < this.seconds; i++)
                {
                    System.Threading.Thread.Sleep(1000);
                    this.ReportProgress(i, this.seconds);
                }
            }
        }
        #endregion
    }
}
