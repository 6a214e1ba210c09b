namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using System.Collections.Generic;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;

    /// <summary>
    /// Step di vista per elencare le operazioni eseguibili relative alle foto evento appena acquisite. I passi di vista
    /// precedenti che hanno preceduto questo sono <see cref="InsertEventPhotoAcquisitionGroupViewStep"/> se
    /// <see cref="OrderViewState.Event"/> supporta la gestione dei gruppi e
    /// <see cref="InsertEventPhotoAcquisitionNameViewStep"/> se <see cref="OrderViewState.Event"/> richiede
    /// il nome di attivazione delle foto acquisite, seguito in entrambi i casi da <see cref="ImportingEventPhotosViewStep"/>.
    /// </summary>
    internal class ImportEventPhotosNextOperationViewStep : NextOperationViewStep
    {
        #region Privati

        /// <summary>
        /// Indica se la vista corrente segue l'importazione di nuove foto evento oppure una semplice visualizzazione.
        /// </summary>
        private bool isImporting;

        #endregion

        #region Costruttori

        public ImportEventPhotosNextOperationViewStep(bool isImporting)
        {
            this.isImporting = isImporting;
        }

        #endregion

        #region Override

        /// <summary>
        /// Restituisce le eventuali operazioni da associare a questa vista.
        /// </summary>
        /// <returns>il metodo può restituire <b>null</b></returns>
        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            // The same collection is captured by every closure below, so all entries act on the
            // photos of the last acquisition.
            var photos = ViewNavigator.ViewState.LastCreatedPhotoAcquisitionPhotos;
            // Editing is offered only when the last acquisition produced at least one photo;
            // printing is still offered when it is empty.
            if (photos.Count > 0)
            {
                yield return new NextOperationItem("S_Views_NextOperations_EditPhotos", () =>
                {
                    // Modifica le foto appena acquisite
                    ViewNavigator.StartTask(new EditSpecifiedPhotosViewTask(photos));
                });
            }

            if (Settings.GetSettings().IsIndexPrintOfEventPhotosEnabled)
            {
                yield return new NextOperationItem("stampa i provini", () =>
                {
                    ViewNavigator.StartTask(new ProcessIndexPrintOfSpecifiedEventPhotosViewTask(photos));
                });
            }

            yield return new NextOperationItem("S_Views_NextOperations_PrintPhotos", () =>
            {
                ViewNavigator.StartTask(new ProcessSpecifiedEventPhotosViewTask(photos));
            });

            // A further import is offered only after an actual import, not when the photos are
            // just being viewed.
            if (isImporting)
            {
                yield return new NextOperationItem("S_Views_NextOperations_ImportPhotos", ImportEventPhotos);
            }
        }

        #endregion

        #region Privati

        /// <summary>
        /// Importa nuove foto evento.
        /// </summary>
        private void ImportEventPhotos()
        {
            ViewNavigator.StartTask(new ImportEventPhotosViewTask());
        }

        #endregion
    }
}
