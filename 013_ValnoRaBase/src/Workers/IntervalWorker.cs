/*
 * Wakes a sleeping worker on a timer that stays disarmed until the worker starts, is armed with
 * the due time and period then, is disarmed when a stop is requested, and is disposed along with
 * the base class's objects.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ValnoRa.Base.Workers
{
    public abstract class IntervalWorker : SleepingWorker
    {
        readonly Timer timer;
        readonly TimeSpan dueTime = TimeSpan.MaxValue;
        readonly TimeSpan period = TimeSpan.MaxValue;

        public IntervalWorker(TimeSpan dueTime, TimeSpan period) : base()
        {
            // Disarmed at creation so no tick arrives before OnStart arms it.
            this.timer = new Timer(TimerCallback, null, Timeout.Infinite, Timeout.Infinite);
            this.dueTime = dueTime;
            this.period = period;
        }

        /// <summary>
        /// One interval sets both the first delay and the period, so 5 seconds ticks at 5, 10, 15
        /// seconds.
        /// </summary>
        public IntervalWorker(TimeSpan interval) : this(interval, interval)
        {
        }

        protected override void OnRequestStop()
        {
            // The base stop logic still runs even if disarming the timer throws.
            try
            {
                StopTimer();
            }
            finally
            {
                base.OnRequestStop();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            StartTimer();
        }

        protected override void RegisterDisposableObjects(ICollection<IDisposable> disposableObjects)
        {
            base.RegisterDisposableObjects(disposableObjects);

            disposableObjects.Add(timer);
        }

        void StartTimer()
        {
            this.timer.Change(dueTime, period);
        }

        void StopTimer()
        {
            this.timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        void TimerCallback(object state)
        {
            this.WakeUp();
        }
    }
}
