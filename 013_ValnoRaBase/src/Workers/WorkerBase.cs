/*
 * Keeps a status of Stopped, Started or Suspended and turns Start, Suspend, Resume and Stop into
 * the protected On* hooks. A hook runs only when the current status allows the move; calls made in
 * any other status do nothing. Subclasses supply the actual work.
 */
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Workers
{
    public abstract class WorkerBase : DisposableObject, IWorker
    {
        #region Campi privati
        private WorkerStatus status = WorkerStatus.Stopped;
        #endregion

        #region Costruttore
        public WorkerBase()
        {
            // The null logger lets the Info calls below work before a logger is assigned.
            Logger = LogManager.GetNullLogger();
        }
        #endregion

        #region Proprietà
        public virtual bool CanSuspendAndResume
        {
            get { return true; }
        }
        public Logger Logger { get; set; }
        public WorkerStatus Status
        {
            get { return status; }
        }
        #endregion

        #region Metodi pubblici
        /// <summary>
        /// Only signals the stop and leaves the status as Started or Suspended. Start stays a no-op
        /// until Stop has set Stopped.
        /// </summary>
        public void RequestStop()
        {
            Logger.Info("RequestStop");
            if (status == WorkerStatus.Started || status == WorkerStatus.Suspended)
            {
                OnRequestStop();
            }
        }

        /// <summary>
        /// When CanSuspendAndResume is false this throws whatever the status; otherwise it acts
        /// only from Suspended. Suspend works the same way from Started.
        /// </summary>
        public void Resume()
        {
            Logger.Info("Resume");
            if (CanSuspendAndResume)
            {
                if (status == WorkerStatus.Suspended)
                {
                    OnResume();
                    status = WorkerStatus.Started;
                }
            }
            else
            {
                throw new System.InvalidOperationException();
            }
        }

        public void Start()
        {
            Logger.Info("Start");
            if (status == WorkerStatus.Stopped)
            {
                OnStart();
                status = WorkerStatus.Started;
            }
        }

        /// <summary>
        /// The stop is signalled before OnJoin waits, and the status becomes Stopped only after
        /// OnJoin returns.
        /// </summary>
        public void Stop()
        {
            Logger.Info("Stop");
            if (status == WorkerStatus.Started || status == WorkerStatus.Suspended)
            {
                OnRequestStop();
                OnJoin();
                status = WorkerStatus.Stopped;
            }
        }

        public void Suspend()
        {
            Logger.Info("Suspend");
            if (CanSuspendAndResume)
            {
                if (status == WorkerStatus.Started)
                {
                    OnSuspend();
                    status = WorkerStatus.Suspended;
                }
            }
            else
            {
                throw new System.InvalidOperationException();
            }
        }
        #endregion

        #region Metodi protetti overridable
        protected virtual void OnResume()
        {
        }

        protected virtual void OnJoin()
        {
        }

        protected abstract void OnRequestStop();

        protected abstract void OnStart();

        protected virtual void OnSuspend()
        {
        }
        #endregion
    }
}
