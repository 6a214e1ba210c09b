/*
 * Builds local synchronization jobs for the output profiles, enqueues them and listens to each
 * job's outcome. When a successful job reports new files, it raises NewFilesImported and sets a
 * flag. When the queue later runs empty, that flag causes a full synchronization after a
 * five-second pause. Synchronization therefore repeats for as long as runs keep finding new files.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using DevExpress.Xpo;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Components
{
    public class OutputProfileLocalSynchronizer : JobProcessor
    {
        /// <summary>
        /// Set by WhenExecuted and cleared by OnEmptyQueue, so a job completion and the empty-queue
        /// callback share this value.
        /// </summary>
        private bool hasFoundNewFiles;

        public event EventHandler NewFilesImported;

        public void WakeUp(bool fullSynchronization)
        {
            Logger.Info("WakeUp", LogParams.Add("FullSynchronization", fullSynchronization), null);
            using (UnitOfWork session = new UnitOfWork())
            {
                List<Job> jobs = new List<Job>();
                foreach (OutputProfile outputProfile in DomainHelper.GetOutputProfiles(session))
                {
                    // The second argument is always false here; a null job skips the profile.
                    LocalSynchronizationJob job = outputProfile.GetLocalSynchronizationJob(fullSynchronization, false);
                    if (job != null)
                    {
                        job.Logger = Logger;
                        // This handler is the only way results reach WhenExecuted; a job without
                        // it could never set hasFoundNewFiles.
                        job.Executed += WhenExecuted;
                        jobs.Add(job);
                    }
                }
                // Enqueue is not called when no profile produced a job.
                if (jobs.Count > 0) Enqueue(jobs);
            }
        }

        protected override void OnEmptyQueue()
        {
            if (hasFoundNewFiles)
            {
                Logger.Info("WakeUp eseguito per nuovi file importati", null, null);
                // Cleared before the new WakeUp, so another round happens only if that round's
                // jobs report new files again.
                hasFoundNewFiles = false;
                Thread.Sleep(TimeSpan.FromSeconds(5));
                // Always a full synchronization, whatever mode the run that found the files used.
                WakeUp(true);
            }
        }

        protected virtual void OnNewFilesImported()
        {
            if (NewFilesImported != null) DelegateUtils.InvokeAsync(NewFilesImported, this, EventArgs.Empty);
        }

        private void WhenExecuted(object sender, JobExecutedEventArgs e)
        {
            // Failed executions, and results that are not a LocalSynchronizationJobResult, are
            // ignored.
            if (e.JobExecution.Succedeed)
            {
                LocalSynchronizationJobResult result = e.JobExecution.Result as LocalSynchronizationJobResult;
                if (result != null && result.HasNewFiles)
                {
                    Logger.Info("Nuovi file importati", null, null);
                    OnNewFilesImported();
                    hasFoundNewFiles = true;
                }
            }
        }
    }
}
