/*
 * Chains one single-thread RelayAsyncProcessor per registered step, and each one is also added as
 * a child worker through AddWorker. Items enter the first processor wrapped with a priority. After
 * a step runs, the wrapper moves to the next processor with the same priority, so each item passes
 * the steps in registration order while different items sit in different stages at once. Enqueuing
 * when no steps exist drops the items. Plain Enqueue tags items with lastPriority, which nothing
 * in this class changes from 0, while each PriorityEnqueue call tags its batch with a new, larger
 * maxPriority.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValnoRa.Base.Workers
{
    public class Pipeline<T> : CompositeWorker
    {
        private class PipelineItem<T1>
        {
            public PipelineItem(T1 item, int priority)
            { 
                this.Item = item;
                this.Priority = priority;
            }

            public T1 Item { get; private set; }

            public int Priority { get; private set; }
        }

        private int lastPriority;
        private int maxPriority;
        private readonly List<RelayAsyncProcessor<PipelineItem<T>>> processors = new List<RelayAsyncProcessor<PipelineItem<T>>>();

        public Pipeline()
        { }

        public void Enqueue(params T[] items)
        {
            if (this.processors.Count > 0)
            {
                foreach (var item in items)
                {
                    this.processors[0].Enqueue(new PipelineItem<T>(item, this.lastPriority));
                }
            }
        }

        public void Enqueue(IEnumerable<T> items)
        {
            this.Enqueue(items.ToArray());
        }

        public void EnqueueAction(Action<T> execute)
        {
            // The new processor will sit at position Count, so index points at the processor after
            // it. For example, the first step gets index 1. The bounds check runs when the step
            // executes, so steps added later are still reached.
            var index = this.processors.Count + 1;
            var processor = new RelayAsyncProcessor<PipelineItem<T>>(x =>
            {
                this.ProcessAndEnqueueToNextProcessor(index, execute, x);
            });

            this.processors.Add(processor);

            this.AddWorker(processor);
        }

        public void PriorityEnqueue(params T[] items)
        {
            if (this.processors.Count > 0)
            {
                // Raised once per call, so a whole batch shares one priority and every later batch
                // gets a higher one, 1 for the first call and 2 for the second.
                this.maxPriority++;
                var lPriority = new List<PipelineItem<T>>();
                foreach (var item in items)
                {
                    lPriority.Add(new PipelineItem<T>(item, this.maxPriority));
                }

                this.processors[0].Enqueue(this.maxPriority, lPriority);
            }
        }

        public void PriorityEnqueue(IEnumerable<T> items)
        {
            this.PriorityEnqueue(items.ToArray());
        }
        
        private void ProcessAndEnqueueToNextProcessor(int nextProcessor, Action<T> execute, PipelineItem<T> argument)
        {
            // If the step throws, the forwarding below is skipped, so the item goes no further
            // down the pipeline.
            execute(argument.Item);

            if (nextProcessor < this.processors.Count)
            {
                this.processors[nextProcessor].Enqueue(argument.Priority, argument);
            }
        }
    }
}
