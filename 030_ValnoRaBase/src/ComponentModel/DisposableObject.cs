/*
 * Implements the dispose pattern as a base class. Dispose and the finalizer both go through one
 * guarded Dispose(bool), which runs managed cleanup only on an explicit Dispose, runs unmanaged
 * cleanup in both cases, and does either at most once. Subclasses add IDisposable members through
 * RegisterDisposableObjects, and DisposeManagedResources collects and disposes them.
 */
using System;
using System.Collections.Generic;

namespace ValnoRa.Base.ComponentModel
{
    public abstract class DisposableObject : IDisposable
    {
        #region variabili per il dispose pattern
        /// <summary>
        /// Set after the first cleanup, so later Dispose calls and the finalizer do nothing.
        /// </summary>
        private bool disposed;
        #endregion

        #region finalizzatore

        ~DisposableObject()
        {
            // Passes false because managed objects may already be finalized at this point, so only
            // unmanaged cleanup runs.
            this.Dispose(false);
        }

        #endregion

        #region distruttori

        public void Dispose()
        {
            this.Dispose(true);
            // Once cleanup has run, the finalizer would only repeat it.
            System.GC.SuppressFinalize(this);
        }

        protected virtual void DisposeManagedResources()
        {
            var disposableObjects = new List<IDisposable>();
            // The list is rebuilt on each call. Null entries are skipped, and an exception from
            // one Dispose is swallowed so the remaining objects are still disposed.
            RegisterDisposableObjects(disposableObjects);

            if (disposableObjects.Count > 0)
            {
                foreach (var disposableObject in disposableObjects)
                {
                    if (disposableObject != null)
                    {
                        try
                        {
                            disposableObject.Dispose();
                        }
                        catch
                        { 
                        }
                    }
                }
            }
        }

        protected virtual void DisposeUnmanagedResources()
        {
        }

        protected virtual void RegisterDisposableObjects(ICollection<IDisposable> disposableObjects)
        {
        }

        #endregion

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.DisposeManagedResources();
                }

                this.DisposeUnmanagedResources();

                this.disposed = true;
            }
        }
    }
}
