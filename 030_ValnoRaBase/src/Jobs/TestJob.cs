/*
 * Simulates work by sleeping through ten equal steps of the given duration, advancing progress by
 * one per step up to the maximum of ten.
 */
using System;
using System.Threading;

namespace ValnoRa.Base.Jobs
{
    public class TestJob : Job
    {
        private readonly TimeSpan duration;
        private const int progressMaximum = 10;

        public TestJob(TimeSpan duration)
        {
            this.duration = duration;
        }

        protected override int GetProgressMaximum()
        {
            return progressMaximum;
        }

        protected override void OnExecute()
        {
            // Each step is a tenth of the duration, e.g. 2 seconds gives ten 200 ms sleeps.
            var singleStep = TimeSpan.FromMilliseconds(duration.TotalMilliseconds / 10d);
            var progressValue = 0;
            while (progressValue < progressMaximum)
            {
                CheckStatus(true);
                Thread.Sleep(singleStep);
                IncrementProgressValue(1);
                progressValue++;
            }
        }
    }
}
