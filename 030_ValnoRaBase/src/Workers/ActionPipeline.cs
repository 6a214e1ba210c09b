/*
 * Runs an ordered list of Action<T> steps over each item by queuing the item into the
 * AsyncProcessor base once per step, at consecutive priorities. Each dequeued copy runs whichever
 * step the item's counter in itemsStatus points to, rather than a step tied to that copy.
 * Enqueuing an item sets a reset flag that restarts its counter at step 0. A per-item lock keeps
 * one item's steps sequential while other items proceed. Steps must be added with EnqueueAction
 * before items are enqueued, because Enqueue reads the step count at that moment.
 */
using System;
using System.Collections.Generic;
using ValnoRa.Base.Utils;

namespace ValnoRa.Base.Workers
{
    public class ActionPipeline<T> : AsyncProcessor<T>
    {
        /// <summary>
        /// Per-item index of the next step to run; it is read and written only under
        /// itemsStatusSyncObject, as are the reset flags and the lock map.
        /// </summary>
        private IDictionary<T, int> itemsStatus = new Dictionary<T, int>();
        private object itemsStatusSyncObject = new object();
        private IList<Action<T>> operations = new List<Action<T>>();
        private IDictionary<T, bool> resetItemsStatus = new Dictionary<T, bool>();
        private IDictionary<T, object> itemLocks = new Dictionary<T, object>();

        public ActionPipeline(int noOfThreads = 1)
            : base(noOfThreads)
        {
        }

        /// <summary>
        /// With 3 steps and priority 5, each item is queued three times, at 5, 6 and 7. With no
        /// steps, nothing is queued beyond the reset flag.
        /// </summary>
        public override void Enqueue(int priority, params T[] items)
        {
            lock (itemsStatusSyncObject)
            {
                foreach (T item in items)
                {
                    resetItemsStatus[item] = true;
                }
            }

            for (int i = 0; i < this.operations.Count; i++)
            {
                base.Enqueue(priority + i, items);
            }
        }

        public void EnqueueAction(Action<T> execute)
        {
            this.operations.Add(execute);
        }

        protected override void Process(T item)
        {
            object itemLock;
            lock (itemsStatusSyncObject)
            {
                if (!this.itemLocks.TryGetValue(item, out itemLock))
                {
                    itemLock = new object();
                    this.itemLocks[item] = itemLock;
                }
            }

            // Steps of the same item run one at a time and in order under the item's lock.
            lock (itemLock)
            {
                int index = int.MaxValue;
                lock (itemsStatusSyncObject)
                {
                    // The flag exists for every item passed through Enqueue above, so the indexer
                    // lookup succeeds. A false flag is written only after itemsStatus has an entry
                    // for the item.
                    if (this.resetItemsStatus[item])
                    {
                        index = 0;
                        this.resetItemsStatus[item] = false;
                    }
                    else
                    {
                        index = this.itemsStatus[item];
                    }

                    this.itemsStatus[item] = index + 1;
                }

                // Surplus copies left over when an item is enqueued again before earlier copies
                // drain find an index at or past the step count and do nothing.
                if (index < this.operations.Count)
                {
                    // The step runs under the item's lock but outside itemsStatusSyncObject, so a
                    // slow step does not block bookkeeping for other items.
                    this.operations[index].Invoke(item);
                }
            }
        }
    }
}
