using System;
using System.Collections.Generic;
using ValnoRa.Base.Components;

namespace ValnoRa.Base.ComponentModel
{
    /// <summary>
    /// Rappresenta una classe base per componenti che utilizzano risorse che necessitano di rilascio in maniera strutturata.
    /// E' possibile estendere il metodo <see cref="RegisterDisposableObjects"/> per registrare ulteriori oggetti da rilasciare.
    /// </summary>
    public abstract class DisposableObject : IDisposable
    {
        #region Campi privati
        /// <summary>
        /// Guards against running cleanup twice, whether from Dispose or from the finalizer.
        /// </summary>
        private bool disposed;
        #endregion

        #region Costruttore

        /// <summary>
        /// Finalizza l'oggetto.
        /// </summary>
        ~DisposableObject()
        {
            Dispose(false);
        }
        #endregion

        #region Metodi pubblici
        public void Dispose()
        {
            Dispose(true);
            // Cleanup already ran, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Rilascia tutte le risorse allocate dalle risorse usate da modo che presentano l'interfaccia <see cref="IDisposable"/>.
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
            // A new list on every call, so subclasses rebuild their registrations each time.
            var disposableObjects = new List<IDisposable>();
            RegisterDisposableObjects(disposableObjects);
            if (disposableObjects.Count > 0)
            {
                foreach (var disposableObject in disposableObjects)
                {
                    // Null entries are skipped and a failing Dispose is swallowed, so one bad
                    // object does not stop the rest from being released.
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

        /// <summary>
        /// Rilascia tutte le risorse allocate che non presentano l'interfaccia <see cref="IDisposable"/>.
        /// </summary>
        protected virtual void DisposeUnmanagedResources()
        {
        }

        /// <summary>
        /// Consente di estendere la registrazione di ulteriori componenti che necessitano il rilascio delle risorse allocate.
        /// </summary>
        /// <param name="disposableObjects">Collezione degli oggetti disposable.</param>
        protected virtual void RegisterDisposableObjects(ICollection<IDisposable> disposableObjects)
        {
        }
        #endregion

        #region Metodi privati
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Managed objects are released only on an explicit Dispose. From the finalizer
                // they may already be finalized.
                if (disposing)
                    DisposeManagedResources();
                DisposeUnmanagedResources();
                disposed = true;
            }

        }
        #endregion
    }
}
