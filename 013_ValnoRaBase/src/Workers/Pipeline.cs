/*
 * Chains stages, each a RelayAsyncProcessor created by EnqueueAction and added as a worker of this
 * CompositeWorker. Items enter only the first stage. After a stage's action runs, the stage
 * forwards the wrapped item with its priority to the next stage, and the last stage stops there.
 * PriorityEnqueue tags each batch one higher than any earlier batch, while Enqueue uses
 * lastPriority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ValnoRa.Base.Workers
{
    public class Pipeline<T> : CompositeWorker
    {
        private readonly List<RelayAsyncProcessor<PipelineItem<T>>> processors = 
            new List<RelayAsyncProcessor<PipelineItem<T>>>();
        private int lastPriority;

        private int maxPriority;

        public Pipeline()
        {
            this.ApartmentState = ApartmentState.STA;
        }

        public ApartmentState ApartmentState { get; set; }

        public void Enqueue( params T[] items )
        {
            // With no stages yet, the items are dropped.
            if ( this.processors.Count > 0 )
            {
                foreach ( T item in items )
                {
                    this.processors[ 0 ].Enqueue( new PipelineItem<T>( item, this.lastPriority ) );
                }
            }
        }

        public void Enqueue( IEnumerable<T> items )
        {
            this.Enqueue( items.ToArray() );
        }

        public void EnqueueAction( Action<T> execute, ThreadPriority priority = ThreadPriority.BelowNormal )
        {
            // Computed before Add, so it equals this stage's index plus one: the first stage
            // (Count 0) forwards to index 1.
            int nextProcessorToEnqueue = this.processors.Count + 1;
            // The stage takes ApartmentState as it is at this moment; changing the property later
            // affects only stages added afterwards.
            var processor = new RelayAsyncProcessor<PipelineItem<T>>( argument => {
                this.ProcessAndEnqueueToNextProcessor( nextProcessorToEnqueue, execute, argument );
            } )
                                {
                                    ThreadPriority = priority,
                                    ApartmentState = ApartmentState
                                };
            this.processors.Add( processor );
            this.AddWorker( processor );
        }

        public void PriorityEnqueue( params T[] items )
        {
            if ( this.processors.Count > 0 )
            {
                // Starting from 0, the first call tags its items 1 and the second 2, and every
                // stage keeps that priority when it forwards an item.
                this.maxPriority++;
                var dataToEnqueue = new List<PipelineItem<T>>();
                foreach ( T item in items )
                {
                    dataToEnqueue.Add( new PipelineItem<T>( item, this.maxPriority ) );
                }

                this.processors[ 0 ].Enqueue( this.maxPriority, dataToEnqueue );
            }
        }

        public void PriorityEnqueue( IEnumerable<T> items )
        {
            this.PriorityEnqueue( items.ToArray() );
        }

        private void ProcessAndEnqueueToNextProcessor( int nextProcessor, Action<T> execute, 
                                                       PipelineItem<T> argument )
        {
            execute( argument.Item );
            if ( nextProcessor < this.processors.Count )
            {
                this.processors[ nextProcessor ].Enqueue( argument.Priority, new[] { argument } );
            }
        }
        private class PipelineItem<T1>
        {
            public PipelineItem( T1 item, int priority )
            {
                this.Item = item;
                this.Priority = priority;
            }

            public T1 Item { get; private set; }
            public int Priority { get; private set; }
        }
    }
}
