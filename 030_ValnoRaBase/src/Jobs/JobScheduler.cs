/*
 * Runs jobs on thread-pool timers, once after a delay, once at a clock time, or repeatedly. Each
 * request becomes a JobSchedulation holding the job, its optional interval and its timer, kept in
 * a set that also serves as the lock. Timers are always armed one-shot: OnTick disarms, runs the
 * job, then rearms or retires it, so runs of one schedule never overlap and the interval counts
 * from the end of each run. Status always reports Started, and lifecycle calls other than Stop and
 * Dispose do nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ValnoRa.Base.Workers;

namespace ValnoRa.Base.Jobs
{
    public class JobScheduler : IDisposable, IWorker
    {
        private bool stopped;
        private HashSet<JobSchedulation> schedulations = new HashSet<JobSchedulation>();

        public JobScheduler()
        {
            this.Logger = this.Logger;
        }

        public bool CanSuspendAndResume
        {
            get { return false; }
        }

        public ValnoRa.Base.Logging.Logger Logger { get; set; }

        public WorkerStatus Status
        {
            get { return WorkerStatus.Started; }
        }

        public void Dispose()
        {
            Stop();
            lock (schedulations)
                foreach (var schedulation in schedulations)
                    schedulation.Timer.Dispose();
        }

        public void RequestStop()
        {
        }

        public void Resume()
        {
        }

        public void ScheduleAfter(TimeSpan delay, Job job)
        {
            Schedule(job, delay, null);
        }

        public void ScheduleAt(DateTime dateTime, Job job)
        {
            // A time already past gives a negative delay, clamped to zero so the job runs at once;
            // e.g. a target one minute ago yields TimeSpan.Zero.
            var delay = dateTime - DateTime.Now;
            if (delay < TimeSpan.Zero)
                delay = TimeSpan.Zero;
            Schedule(job, delay, null);
        }

        public void ScheduleEvery(TimeSpan interval, Job job)
        {
            Schedule(job, interval, interval);
        }

        public void Start()
        {
        }

        public void Stop()
        {
            lock (schedulations)
            {
                // Once set, stopped is never cleared, so every later tick retires its schedule
                // instead of rearming it.
                stopped = true;
                foreach (var schedulation in schedulations)
                    schedulation.Timer.Change(-1, -1);
            }
        }

        public void Suspend()
        {
        }

        private void OnTick(object state)
        {
            var schedulation = (JobSchedulation) state;

            try
            {
                lock (schedulations)
                    schedulation.Timer.Change(-1, -1);

                schedulation.Job.Execute();
            }
            catch (Exception ex)
            {
                ValnoRa.Base.Logging.LogManager.GetLogger(this, Logging.LoggerInformation.InformationsAndErrors).Error(ex);
            }
            finally
            {
                lock (schedulations)
                {
                    // A repeating schedule is rearmed for one more interval; a one-shot schedule,
                    // or any schedule after Stop, is removed from the set and its timer disposed.
                    if ((!stopped) && schedulation.Interval.HasValue)
                        schedulation.Timer.Change((long)schedulation.Interval.Value.TotalMilliseconds, -1);
                    else
                    {
                        if (schedulations.Contains(schedulation))
                            schedulations.Remove(schedulation);
                        schedulation.Timer.Dispose();
                    }
                }
            }
        }

        private void Schedule(Job job, TimeSpan dueTime, TimeSpan? interval)
        {
            var sch = new JobSchedulation(job, interval);
            // Created disarmed so the callback cannot fire before sch.Timer is set and the entry
            // is in the set.
            var timer = new Timer(OnTick, sch, -1, -1);
            sch.Timer = timer;

            lock (schedulations)
                schedulations.Add(sch);

            timer.Change((long)dueTime.TotalMilliseconds, -1);
        }

        private class JobSchedulation
        {
            public JobSchedulation(Job job, TimeSpan? interval)
            {
                this.Job = job;
                Interval = interval;
            }

            public JobSchedulation(Job job) : this(job, null)
            {
            }

            public TimeSpan? Interval { get; private set; }
            public Job Job { get; private set; }
            public Timer Timer { get; set; }
        }
    }
}
