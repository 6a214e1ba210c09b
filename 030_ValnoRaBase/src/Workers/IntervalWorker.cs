/*
 * A SleepingWorker whose System.Threading.Timer wakes it after dueTime and then every period. The
 * timer is created disabled, armed in OnStart after the base start, disarmed in OnRequestStop
 * before the base stop, and handed to RegisterDisposableObjects for disposal. Each tick runs on a
 * timer thread and only calls WakeUp, so the actual work is supplied by derived classes through
 * the worker's own run.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ValnoRa.Base.Workers
{
    public abstract class IntervalWorker : SleepingWorker
    {
        private readonly Timer timer;
        private readonly TimeSpan dueTime = TimeSpan.MaxValue;
        private readonly TimeSpan period = TimeSpan.MaxValue;

        public IntervalWorker(TimeSpan dueTime, TimeSpan period)
        {
            // Infinite due time and period keep the timer silent until StartTimer arms it, so the
            // callback cannot fire before the fields below are set.
            this.timer = new Timer(this.TimerCallback, null, Timeout.Infinite, Timeout.Infinite);
            this.dueTime = dueTime;
            this.period = period;
        }

        /// <summary>
        /// One interval serves as both the first delay and the period; for example, 30 seconds
        /// means a wake-up 30 seconds after start and every 30 seconds after that.
        /// </summary>
        public IntervalWorker(TimeSpan interval) : this(interval, interval) { }

        protected override void OnRequestStop()
        {
            try
            {
                // The finally ensures that the base stop request still runs even if changing the
                // timer throws.
                this.StopTimer();
            }
            finally
            {
                base.OnRequestStop();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            this.StartTimer();
        }

        protected override void RegisterDisposableObjects(ICollection<IDisposable> disposableObjects)
        {
            base.RegisterDisposableObjects(disposableObjects);
            disposableObjects.Add(this.timer);
        }

        private void StartTimer()
        {
           // A period of Timeout.InfiniteTimeSpan makes the timer fire only once, after dueTime.
           this.timer.Change(this.dueTime, this.period);
        }

        private void StopTimer()
        {
            this.timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void TimerCallback(object state)
        {
            this.WakeUp();
        }
    }
}
