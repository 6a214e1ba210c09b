/*
 * Executes queued jobs one at a time on a single worker thread, skipping any whose CanExecute
 * returns false. The job being run is kept in currentJob under a lock, so stop, suspend and resume
 * calls arriving on other threads reach that job before the base worker handles them. Jobs without
 * a usable logger borrow the processor's.
 */
using ValnoRa.Base.Logging.LoggingServices;
using ValnoRa.Base.Workers;

namespace ValnoRa.Base.Jobs
{
    public class JobProcessor : AsyncProcessor<Job>
    {
        private object currentJobSyncObject = new object();
        private Job currentJob;

        public JobProcessor()
            : base(1)
        {
        }

        protected override bool CanProcess(Job item)
        {
            return item.CanExecute();
        }

        protected override void OnJoin()
        {
            // The running job is cancelled before the base join, which waits for the worker thread
            // to end.
            lock (currentJobSyncObject)
                if (currentJob != null)
                    currentJob.Cancel();
            
            base.OnJoin();
        }

        protected override void OnRequestStop()
        {
            lock (currentJobSyncObject)
                if (currentJob != null)
                    currentJob.RequestCancel();
            
            base.OnRequestStop();
        }

        protected override void OnResume()
        {
            lock (currentJobSyncObject)
                if (currentJob != null)
                    currentJob.Resume();
            
            base.OnResume();
        }

        protected override void OnSuspend()
        {
            lock (currentJobSyncObject)
                if (currentJob != null)
                    currentJob.Suspend();
            
            base.OnSuspend();
        }

        protected override void Process(Job item)
        {
            lock (currentJobSyncObject)
                currentJob = item;
            
            try
            {
                if (item.Logger == null || item.Logger is NullLogger)
                    item.Logger = Logger;
                
                item.Execute();
            }
            finally
            {
                // Cleared in finally so later lifecycle calls never reach a job that has already
                // returned or thrown.
                lock (currentJobSyncObject)
                    currentJob = null;
            }
        }
    }
}
