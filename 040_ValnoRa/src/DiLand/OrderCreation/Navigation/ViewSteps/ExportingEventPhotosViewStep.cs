namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using ValnoRa.Base.Jobs;
    using ValnoRa.Base.Logging;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Jobs;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewStateParams;

    /// <summary>
    /// Step di vista per esportare una selezione di foto evento effettuando le operazioni indicate in
    /// <see cref="OrderViewState.ExportEventPhotosParams"/>, salvando il risultato nella directory indicata dall'utente.
    /// </summary>
    internal class ExportingEventPhotosViewStep : ExecuteJobViewStep
    {
        #region Override

        /// <summary>
        /// Configura il job per esportare foto evento effettuando le operazioni indicate in
        /// <see cref="OrderViewState.ExportEventPhotosParams"/>, salvando il risultato nella directory indicata dall'utente.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override Job GetJob()
        {
            // Every export option comes from the parameters filled in by the earlier parameters
            // step; the unit of work is passed so the job works on the same session as the view
            // state.
            var state = ViewNavigator.ViewState;
            var foundPhotos = state.SearchEventPhotosParams.FoundPhotos;
            var exportParams = state.ExportEventPhotosParams;
            return new ExportEventPhotosJob(
                state.UnitOfWork,
                foundPhotos,
                exportParams.DestinationDirectory,
                exportParams.CropMode,
                exportParams.ApplyCorrections,
                exportParams.MaxSize,
                exportParams.DirectoryStructure)
            {
                Logger = LogManager.GetLogger(typeof(ExportEventPhotosJob))
            };
        }

        /// <summary>
        /// Restituisce il messaggio da mostrare all'utente mentre viene eseguito il job.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override string GetMessage()
        {
            return "S_Views_ExportingEventPhotos_Message";
        }

        #endregion
    }
}
