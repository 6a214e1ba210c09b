/*
 * Runs a list of actions, registered with EnqueueAction, over each item as the base AsyncProcessor
 * calls Process. Enqueue marks each item for reset and puts it into the base queue once per
 * action. Each later Process call for that item runs the item's next action, whose index is kept
 * in itemsStatus, so the queued copies add up to one pass through the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValnoRa.Base.Workers
{
    public class ActionPipeline<T> : AsyncProcessor<T>
    {
        private IDictionary<T, int> itemsStatus = new Dictionary<T, int>();
        private object itemsStatusSyncObject = new object();

        private IList<Action<T>> operations = new List<Action<T>>();

        private IDictionary<T, bool> resetItemsStatus = new Dictionary<T, bool>();

        private IDictionary<T, object> itemLocks = new Dictionary<T, object>();

        public ActionPipeline( int noOfThreads = 1 ) 
            : base( noOfThreads )
        {
        }

        /// <summary>
        /// With three actions, Enqueue(5, x) queues x at priorities 5, 6 and 7. Copies already
        /// queued don't cover actions added afterwards.
        /// </summary>
        public override void Enqueue( int priority, params T[] items )
        {
            lock ( itemsStatusSyncObject )
            {
                foreach (T item in items)
                {
                    resetItemsStatus[ item ] = true;
                }
            }
            for ( int index = 0; index < operations.Count; index++ )
            {
                base.Enqueue( priority + index, items );
            }
        }

        public void EnqueueAction( Action<T> execute )
        {
            operations.Add( execute );
        }

        protected override void Process( T item )
        {
            object itemLock;
            lock ( itemsStatusSyncObject )
            {
                if ( !itemLocks.TryGetValue( item, out itemLock ) )
                {
                    itemLock = new object();
                    itemLocks[ item ] = itemLock;
                }
            }

            // Steps of the same item run one at a time and in order under the item's lock.
            lock ( itemLock )
            {
                int currentIndex = int.MaxValue;
                lock ( itemsStatusSyncObject )
                {
                    // A fresh Enqueue restarts the item at action 0; otherwise the stored index is
                    // used. An index past the end, left by extra copies, runs nothing.
                    if ( resetItemsStatus[ item ] ) // reset
                    {
                        currentIndex = 0;
                        resetItemsStatus[ item ] = false;
                    }
                    else
                    {
                        currentIndex = itemsStatus[ item ];
                    }

                    itemsStatus[ item ] = currentIndex + 1;
                }

                if ( currentIndex < operations.Count )
                {
                    operations[ currentIndex ]
                        .Invoke( item );
                }
            }
        }
    }
}
