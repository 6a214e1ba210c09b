namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Jobs;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewStateParams;
    using ValnoRa.Base.Jobs;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Logging;

    /// <summary>
    /// Step di vista per esportare una selezione di foto evento effettuando le operazioni indicate in
    /// <see cref="OrderViewState.ExportEventPhotosParams"/>, salvando il risultato nella directory indicata dall'utente.
    /// </summary>
    internal class ExportingEventPhotosForBatchViewStep : ExecuteJobViewStep
    {
        #region Override

        /// <summary>
        /// Configura il job per esportare foto evento effettuando le operazioni indicate in
        /// <see cref="OrderViewState.ExportEventPhotosParams"/>, salvando il risultato nella directory indicata dall'utente.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override Job GetJob()
        {
            // The job gets the found photos and the full path of the directory chosen by the user;
            // both must already be set in the view state, or this throws.
            var state = ViewNavigator.ViewState;
            var foundPhotos = state.SearchEventPhotosParams.FoundPhotos;
            return new ExportEventPhotosForBatchJob(foundPhotos, state.SelectedDirectory.FullName);
        }

        /// <summary>
        /// Restituisce il messaggio da mostrare all'utente mentre viene eseguito il job.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override string GetMessage()
        {
            // Shares its message key with the non-batch export step, so both show the same text
            // while running.
            return "S_Views_ExportingEventPhotos_Message";
        }

        #endregion
    }
}
