/*
 * Base job that runs a subclass's Synchronize under a process-wide lock, passing the
 * full-synchronization flag given at construction. It stores whether anything was synchronized as
 * the job result.
 */
namespace ValnoRa.DiLand.Library.Jobs {
    using System;

    using ValnoRa.Base.Jobs;

    public abstract class LocalSynchronizationJob : Job {

        #region Private Fields

        /// <summary>
        /// Static and shared by all subclasses, so no two synchronizations of any kind overlap
        /// within the process.
        /// </summary>
        private static readonly Object syncObject = new Object();

        private readonly Boolean fullSynchronization;

        #endregion

        #region Constructors

        public LocalSynchronizationJob(Boolean fullSynchronization) {
            this.fullSynchronization = fullSynchronization;
        }

        #endregion

        #region Methods

        protected override void OnExecute() {
            lock(syncObject) {
                Boolean somethingSynchronized = Synchronize(fullSynchronization);
                // The result is set inside the lock, after Synchronize returns. If Synchronize
                // throws, no result is assigned here.
                Result = new LocalSynchronizationJobResult(somethingSynchronized);
            }
        }

        protected abstract Boolean Synchronize(Boolean fullSynchronization);

        #endregion

    }

}
