using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    #region class SelectDirManager

    /// <summary>
    /// Gestisce la scelta di una cartella da parte dell'utente, poichè il client corrente chiede ad un servizio remoto di 
    /// andare a fare scegliere la cartella ad un altro client remoto. 
    /// Questa classe è in grado di continuare ad interrogare il servizio remoto in attesa che l'utente termini la scelta 
    /// della cartella.
    /// </summary>
    public class SelectDirManager
    {
        #region fields

        /// <summary>
        /// Fires first after 1000 ms and then every 1500 ms for as long as the instance lives.
        /// Ticks do nothing while active is false.
        /// </summary>
        private readonly Timer tryGetFolderTimer;
        private string usedDirectoryId;
        private string sessionId;
        /// <summary>
        /// Volatile because the continuation in Open writes it, while timer threads read it and
        /// clear it.
        /// </summary>
        private volatile bool active;
        private object userObject;

        #endregion

        /// <summary>
        /// Inizializza una nuova istanza della classe <see cref="SelectDirManager"/>.
        /// </summary>
        public SelectDirManager()
        {
            // Creo il timer interrogazione del server in stato di ping.
            tryGetFolderTimer = new Timer(this.TimerProc, null, 1000, 1500);
        }

        #region private methods

        /// <summary>
        /// Callback interrogazione del server in stato di ping.
        /// </summary>
        /// <param name="state">L'oggetto con lo stato.</param>
        private void TimerProc(object state)
        {
            // Polling happens only while armed. It is disarmed before the server call, so a tick
            // that fires during a slow query returns here instead of querying again.
            if (!active)
                return;

            // Disattivo l'allarme.
            active = false;

            // Vado a vedere se la cartella è stata selezionata.
            string folder;
            lock (DiLandApp.Core.PrintSyncObject)
            {
                folder = DiLandApp.Core.Server.TryGetSelectedFolder();
            }

            // Se la cartella non è stata selezionata 
            if (folder == "null")
            {
                // The literal text "null" from the server means the choice was discarded. Polling
                // stays disarmed until the next Open.
                if (this.Discarded != null)
                {
                    this.Discarded(this, EventArgs.Empty);
                }
            }
            else if (!string.IsNullOrWhiteSpace(folder))
            {
                // Salvo la cartella usata.
                UsedDirectoryUtils.SetUsedDirectory(usedDirectoryId, folder);

                // Se la cartella è stata selezionata 
                if (this.Selected != null)
                {
                    // Raised on the timer thread after the folder is saved under usedDirectoryId.
                    // Polling stays disarmed until the next Open.
                    this.Selected(this, new SelectedDirEventArgs(folder) { SessionId = sessionId, UserObject = userObject });
                }
            }
            else
            {
                // Riattivo l'allarme.
                active = true;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Apre il processo.
        /// </summary>
        /// <param name="usedDirectoryId">L'identificativo della cartella precedentemente selezionata.</param>
        /// <param name="sessionId">L'identificativo di una sessione da ripristinare a seguito della selezione della cartella.</param>
        /// <param name="userObject">Un oggetto definito dall'utente da ripristinare a seguito della selezione della cartella.</param>
        public void Open(string usedDirectoryId, string sessionId = null, object userObject = null)
        {
            // Polling is disarmed at the start and rearmed only by the continuation, after
            // BeginFolderSelection has returned; if it throws, Discarded is raised instead.
            // FromCurrentSynchronizationContext needs a synchronization context, so call Open from
            // the UI thread.
            this.usedDirectoryId = usedDirectoryId;
            this.sessionId = sessionId;
            this.userObject = userObject;

            // Disattivo l'allarme.
            active = false;

            // Invio di una nuova richiesta.
            Task.Factory.StartNew(() =>
            {
                string folder;
                // This uses the same lock as TimerProc, so sending the request and polling for the
                // answer never overlap.
                lock (DiLandApp.Core.PrintSyncObject)
                {
                    // Recupero la cartella usata in precedenza.
                    folder = UsedDirectoryUtils.GetUsedDirectory(this.usedDirectoryId, null);

                    // Avvio la selezione della cartella sul server.
                    DiLandApp.Core.Server.BeginFolderSelection(folder);
                }
            }).ContinueWith(parent =>
            {
                // Reading Exception marks it as observed; the request was not sent, so no polling.
                if (parent.Exception != null)
                {
                    if (this.Discarded != null)
                    {
                        this.Discarded(this, EventArgs.Empty);
                    }
                    return;
                }

                // Riattivo l'allarme.
                active = true;
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Chiude il processo.
        /// </summary>
        public void End()
        {
            // Disposing the timer ends polling for good. An Open after End still sends the
            // request, but nothing polls for the answer.
            active = false;
            tryGetFolderTimer.Dispose();
        }

        #endregion

        #region events

        /// <summary>
        /// Gestisce la terminazione del processo di scelta di una cartella.
        /// </summary>
        public event EventHandler<SelectedDirEventArgs> Selected;

        /// <summary>
        /// Gestisce le scarterminazione del processo di scelta di una cartella.
        /// </summary>
        public event EventHandler Discarded;

        #endregion
    }

    #endregion
}
