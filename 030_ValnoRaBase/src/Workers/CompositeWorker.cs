/*
 * Acts as a worker that drives a list of child workers, forwarding each lifecycle step to every
 * child under workersSyncObject. Children come from the AddWorkers hook at the first start, or
 * from AddWorker at any time, which brings a newcomer to the composite's current status. Stopping
 * runs a full Stop on each child in turn, while a stop request only signals them.
 */
using System;
using System.Collections.Generic;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;

namespace ValnoRa.Base.Workers
{
    public abstract class CompositeWorker : WorkerBase
    {
        private readonly ICollection<IWorker> workers = new List<IWorker>();
        private readonly object workersSyncObject = new object();

        protected void AddWorker(IWorker worker)
        {
            Logger.Info("AddWorker", LogParams.Add("Worker", worker));

            lock (workersSyncObject)
            {
                this.workers.Add(worker);
                // Mirrors the composite's status onto the new child; the switch runs inside the
                // lock, so a concurrent start, stop, suspend or resume cannot walk the list
                // mid-add.
                switch (Status)
                {
                    case WorkerStatus.Started:
                        worker.Start();
                        break;
                    case WorkerStatus.Suspended:
                        worker.Suspend();
                        break;
                    case WorkerStatus.Stopped:
                        worker.Stop();
                        break;
                }
            }
        }

        protected override void OnJoin()
        {
            lock (workersSyncObject)
                foreach (var w in workers)
                {
                    w.Stop();
                    Logger.Info("Worker figlio stoppato", LogParams.Add("Worker", w));
                }
        }

        protected override void OnRequestStop()
        {
            lock (workersSyncObject)
                foreach (var w in workers)
                    w.RequestStop();
        }

        protected override void OnResume()
        {
            base.OnResume();
            lock (workersSyncObject)
                foreach (var w in workers)
                {
                    w.Resume();
                    Logger.Info("Worker figlio ripristinato", LogParams.Add("Worker", w));
                }
        }

        protected override void OnStart()
        {
            lock (workersSyncObject)
            {
                // Children are gathered only when the list is empty, so a restart reuses the same
                // children rather than adding them again.
                if (workers.Count == 0)
                    AddWorkers(workers.GetAdder());

                foreach (var w in workers)
                {
                    w.Start();
                    Logger.Info("Worker figlio avviato", LogParams.Add("Worker", w));
                }
            }
        }

        /// <summary>
        /// Called with an adder bound to the child list, while the lock is held, at the first
        /// start.
        /// </summary>
        protected virtual void AddWorkers(Action<IWorker> add)
        {
        }

        protected override void OnSuspend()
        {
            base.OnSuspend();
            lock (workersSyncObject)
                foreach (var w in workers)
                {
                    w.Suspend();
                    Logger.Info("Worker figlio sospeso", LogParams.Add("Worker", w));
                }
        }
    }
}
