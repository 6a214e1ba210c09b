/*
 * Raises a one-time ShutdownRequired event at a set wall-clock time while the worker runs. The
 * timer is created disarmed. OnStart clears IsShutdownRequired and arms the timer for the span
 * between now and ShutdownDateTime, and OnRequestStop disarms it again. When the timer fires, the
 * callback disarms it, sets the flag and raises the event on a thread-pool thread, not the UI
 * thread. The timer is registered with the base class for disposal.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Workers;
using System.Threading;

namespace ValnoRa.Base.Components
{
    public class ShutdownController : WorkerBase
    {
        private readonly System.Threading.Timer timer;

        public DateTime? ShutdownDateTime { get; set; }

        public ShutdownController(DateTime? shutdownDateTime = null)
        {
            this.ShutdownDateTime = shutdownDateTime;
            this.timer = new System.Threading.Timer(this.OnTimerCallback, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        public event EventHandler ShutdownRequired;

        public bool IsShutdownRequired { get; private set; }

        protected override void OnRequestStop()
        {
            this.timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        protected virtual void OnShutdownRequired()
        {
            DelegateUtils.Invoke(this.ShutdownRequired, this, EventArgs.Empty);
        }

        protected override void OnStart()
        {
            this.IsShutdownRequired = false;

            this.timer.Change(Timeout.Infinite, Timeout.Infinite);
            
            if (this.ShutdownDateTime != null)
            {
                var interval = ShutdownDateTime.Value - DateTime.Now;

                // If ShutdownDateTime is null or already past, nothing is armed for this start; a
                // time ten minutes ahead gives 600000 ms.
                if (interval.TotalMilliseconds > 0)
                {
                    // The period equals the due time, but the callback disarms the timer at once,
                    // so it fires only once per start.
                    this.timer.Change(interval, interval);
                }
            }
        }

        protected override void RegisterDisposableObjects(ICollection<IDisposable> disposableObjects)
        {
            disposableObjects.Add(this.timer);

            base.RegisterDisposableObjects(disposableObjects);
        }

        private void OnTimerCallback(object state)
        {
            this.timer.Change(Timeout.Infinite, Timeout.Infinite);

            this.IsShutdownRequired = true;

            this.OnShutdownRequired();
        }
    }
}
