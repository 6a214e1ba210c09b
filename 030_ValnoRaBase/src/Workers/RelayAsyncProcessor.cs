/*
 * An AsyncProcessor with one thread whose admission test and work come from delegates. A null
 * canProcess accepts every item, and each accepted item goes straight to the process delegate.
 */
using System;

namespace ValnoRa.Base.Workers
{
    public class RelayAsyncProcessor<T> : AsyncProcessor<T>
    {
        private Predicate<T> canProcess;
        private Action<T> process;

        public RelayAsyncProcessor(Predicate<T> canProcess, Action<T> process)
            :base(1)
        {
            this.canProcess = canProcess;
            this.process = process;
        }

        public RelayAsyncProcessor(Action<T> process) : this(null, process)
        { }

        protected override bool CanProcess(T item)
        {
            return this.canProcess == null || this.canProcess(item);
        }

        protected override void Process(T item)
        {
            this.process(item);
        }
    }
}
