/*
 * Adapts delegates to AsyncProcessor, passing 1 to the base constructor. CanProcess calls the
 * predicate, or accepts every item when none was given, and Process calls the action.
 */
using System;

namespace ValnoRa.Base.Workers
{
    public class RelayAsyncProcessor<T> : AsyncProcessor<T>
    {
        private readonly Predicate<T> canProcess;

        private readonly Action<T> process;

        public RelayAsyncProcessor( Action<T> process )
            : this( null, process )
        {
        }

        public RelayAsyncProcessor( Predicate<T> canProcess, Action<T> process )
            : base( 1 )
        {
            this.canProcess = canProcess;
            this.process = process;
        }

        protected override bool CanProcess( T item )
        {
            return this.canProcess == null || this.canProcess.Invoke( item );
        }

        protected override void Process( T item )
        {
            this.process.Invoke( item );
        }
    }
}
