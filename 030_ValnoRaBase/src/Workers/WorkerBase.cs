/*
 * Keeps the Stopped, Started and Suspended state of a worker and turns the public lifecycle calls
 * into the protected On hooks. Each call logs itself, acts only from a state where it applies and
 * otherwise does nothing, and records the new status only after the hook returns, so a throwing
 * hook leaves the status unchanged.
 */
using System;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Workers
{
    public abstract class WorkerBase : DisposableObject, IWorker
    {
        private WorkerStatus status = WorkerStatus.Stopped;

        public WorkerBase()
        {
            Logger = LogManager.GetLogger(this, LoggerInformation.InformationsAndErrors);
        }

        public virtual bool CanSuspendAndResume
        {
            get { return true; }
        }

        public Logger Logger { get; set; }

        public WorkerStatus Status
        {
            get { return status; }
        }

        public void RequestStop()
        {
            Logger.Info("RequestStop");

            // A stop request only signals the hook; the status stays Started or Suspended until
            // Stop runs.
            if (status == WorkerStatus.Started || status == WorkerStatus.Suspended)
                OnRequestStop();
        }

        public void Resume()
        {
            Logger.Info("Resume");

            // A worker that cannot suspend throws InvalidOperationException here in any state,
            // even when already started.
            if (CanSuspendAndResume)
            {
                if (status == WorkerStatus.Suspended)
                {
                    OnResume();
                    status = WorkerStatus.Started;
                }
            }
            else
                throw new InvalidOperationException();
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

        public void Stop()
        {
            Logger.Info("Stop");

            if (status == WorkerStatus.Started || status == WorkerStatus.Suspended)
            {
                // The request is sent before the join, so OnJoin waits for work that has already
                // been told to end.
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
                throw new InvalidOperationException();
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnJoin()
        {
        }

        protected virtual void OnSuspend()
        {
        }

        protected abstract void OnRequestStop();
        protected abstract void OnStart();
    }
}
