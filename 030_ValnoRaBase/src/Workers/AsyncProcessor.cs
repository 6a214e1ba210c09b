/*
 * Feeds items to worker threads through per-priority FIFO queues held in a dictionary guarded by
 * itemsSyncObject. Enqueue adds items under the lock and then calls Invoke to wake the threads;
 * each woken thread runs OnInvoke, which keeps taking the highest-priority item until every queue
 * is empty, then resets the priority counters and calls OnEmptyQueue. A failing Process call is
 * logged and the loop moves on to the next item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Workers
{
    public abstract class AsyncProcessor<T> : ThreadWorker
    {
        private readonly object itemsSyncObject = new object();
        private readonly Dictionary<int, Queue<T>> queues = new Dictionary<int, Queue<T>>();
        private int maxPriority;
        private int lastPriority;

        public AsyncProcessor(int noOfThreads = 1) : base(noOfThreads)
        {
        }

        public void ClearPendingOperations()
        {
            lock (itemsSyncObject)
                queues.Clear();
        }

        /// <summary>
        /// Uses the priority of the most recent enqueue, which falls back to 0 once the queues have
        /// drained.
        /// </summary>
        public void Enqueue(params T[] items)
        {
            Enqueue(lastPriority, items);
        }

        public void Enqueue(IEnumerable<T> items)
        {
            Enqueue(items.ToArray());
        }

        public virtual void Enqueue(int priority, params T[] items)
        {
            // An empty batch neither creates a queue nor wakes the threads.
            if (items.Length > 0)
            {
                lock (itemsSyncObject)
                {
                    if (priority > maxPriority)
                        maxPriority = priority;
                    lastPriority = priority;
                    Queue<T> queue;
                    if (!queues.TryGetValue(priority, out queue))
                    {
                        queue = new Queue<T>();
                        queues.Add(priority, queue);
                    }

                    foreach (var item in items)
                    {
                        Logger.Info("Enqueue", LogParams.Add("Item", item).And("Priority", priority));
                        queue.Enqueue(item);
                    }
                }
                Invoke();
            }
        }

        public void Enqueue(int priority, IEnumerable<T> items)
        {
            Enqueue(priority, items.ToArray());
        }

        public void PriorityEnqueue(params T[] items)
        {
            // Goes one level above the highest priority used since the queues last drained; e.g.
            // with items at 0 and 3 queued, the new items go in at 4 and are taken first.
            Enqueue(maxPriority + 1, items);
        }

        public void PriorityEnqueue(IEnumerable<T> items)
        {
            PriorityEnqueue(items.ToArray());
        }
        
        public void StopAndClearPendingOperations()
        {
            // Stop joins the threads first, so no thread is still dequeuing when the queues are
            // cleared.
            Stop();
            ClearPendingOperations();
        }

        protected virtual bool CanProcess(T item)
        {
            return true;
        }

        protected virtual void OnEmptyQueue()
        {
        }

        protected override void OnInvoke()
        {
            T item;

            while (true)
            {
                if (!TryDequeueItem(out item))
                    break;

                // Blocks here while suspended, and a stop request throws WorkerStopException,
                // which ends the thread and leaves the remaining items queued.
                CheckStatus();

                // Items refused by CanProcess are dropped, not requeued.
                if (CanProcess(item))
                {
                    try
                    {
                        Process(item);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Eccezione in Process", ex);
                    }
                }
                else
                    Logger.Info("CanProcess = false");
            }

            Logger.Info("Nessun elemento in coda");

            // With the counters back at 0, the next PriorityEnqueue starts again at level 1.
            lock (itemsSyncObject)
            {
                maxPriority = 0;
                lastPriority = 0;
            }

            OnEmptyQueue();
        }

        protected abstract void Process(T item);

        private bool TryDequeueItem(out T result)
        {
            lock (itemsSyncObject)
            {
                // Scans keys from the highest priority down and takes from the
                // first non-empty queue.
                foreach (var priority in queues.Keys.OrderByDescending(p => p))
                {
                    var queue = queues[priority];
                    if (queue.Count > 0)
                    {
                        Logger.Info("TryDequeueItem", LogParams.Add("Priority", priority));
                        result = queue.Dequeue();
                        return true;
                    }
                }
                result = default(T);
                return false;
            }
        }
    }
}
