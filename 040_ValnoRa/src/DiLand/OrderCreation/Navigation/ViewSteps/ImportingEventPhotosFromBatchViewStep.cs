namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using ValnoRa.Base.Jobs;
    using ValnoRa.DiLand.Library.Jobs;

    /// <summary>
    /// Step di vista per l'importazione delle foto evento.
    /// </summary>
    internal class ImportingEventPhotosFromBatchViewStep : ExecuteJobViewStep
    {
        #region Override

        /// <summary>
        /// Restituisce il job configurato per l'importazione delle foto evento nel percorso di invio corrente.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override Job GetJob()
        {
            var state = ViewNavigator.ViewState;
            // Imports from the directory chosen by the user; SelectedDirectory must be set before
            // this step runs.
            return new ImportEventPhotosFromBatchJob(state.SelectedDirectory.FullName);
        }

        /// <summary>
        /// Restituisce il messaggio da mostrare all'utente mentre viene eseguito il job.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override string GetMessage()
        {
            return "S_Views_ImportingEventPhotos_Message";
        }
        #endregion
    }
}
