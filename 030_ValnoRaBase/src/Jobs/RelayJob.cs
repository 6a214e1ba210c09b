/*
 * Wraps delegates as jobs: RelayCollectionJob supplies an action as the per-item step for a
 * collection, and RelayJob runs a single action gated by an optional predicate.
 */
using System;
using System.Collections.Generic;
using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Jobs
{
    public class RelayCollectionJob<T>:CollectionJob<T>
    {
        private readonly Action<T> action;

        public RelayCollectionJob(ICollection<T> items,Action<T> action):base(items)
        {
            this.action = action;
        }

        protected override void ExecuteOnItem(T item)
        {
            action(item);
        }
    }

    public class RelayJob : Job
    {
        private readonly Func<bool> canExecuteFunc;
        private readonly Action executeAction;

        public RelayJob(Func<bool> canExecuteFunc, Action executeAction)
        {
            this.canExecuteFunc = canExecuteFunc;
            this.executeAction = executeAction;
            // Set here, so the job starts with an errors-only logger of its own.
            Logger = LogManager.GetLogger(this, LoggerInformation.ErrorsOnly);
        }

        public RelayJob(Action executeAction)
            : this(null, executeAction)
        {
        }

        /// <summary>
        /// The job reports no support for cancellation or progress.
        /// </summary>
        public override bool CancellationSupported
        {
            get { return false; }
        }

        public override bool ProgressSupported
        {
            get { return false; }
        }

        public override bool CanExecute()
        {
            // A null predicate means the job is always executable.
            return canExecuteFunc == null || canExecuteFunc();
        }

        protected override void OnExecute()
        {
            executeAction();
        }
    }
}
