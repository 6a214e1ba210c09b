/*
 * Runs one abstract action per item of a fixed collection as a Job. The progress maximum equals
 * the item count and each item advances progress by one, either in sequence or through
 * Parallel.ForEach.
 */
using System.Collections.Generic;

namespace ValnoRa.Base.Jobs
{
    public abstract class CollectionJob<T> : Job
    {
        private readonly ICollection<T> items;

        public CollectionJob(ICollection<T> items)
        {
            this.items = items;
        }

        /// <summary>
        /// True runs ExecuteOnItem for the items at the same time, on pool threads.
        /// </summary>
        public bool ExecuteInParallel { get; set; }

        protected override int GetProgressMaximum()
        {
            return this.items.Count;
        }

        protected override void OnExecute()
        {
            if (this.ExecuteInParallel)
            {
                // Each item checks for suspend or cancel before it runs. A cancel throws out of
                // ForEach wrapped in an AggregateException, which the base run drops because the
                // cancel event is set.
                System.Threading.Tasks.Parallel.ForEach(this.items, item =>
                {
                    this.CheckStatus();
                    this.ExecuteOnItem(item);
                    // Locking on the collection serialises progress updates from pool threads,
                    // because the base increment is a plain read followed by a write.
                    lock (this.items)
                    {
                        this.IncrementProgressValue(1);
                    }
                });
                return;
            }

            foreach (var item in this.items)
            {
                this.CheckStatus();
                this.ExecuteOnItem(item);
                this.IncrementProgressValue(1);
            }
        }

        protected abstract void ExecuteOnItem(T item);
    }
}
