namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Jobs;
    using static ValnoRa.DiLand.WindowsApp.DiLandApp;
    using ValnoRa.Base.Jobs;

    /// <summary>
    /// Step di vista per stampare le foto evento effettuando le operazioni indicate in
    /// <see cref="OrderViewState.ProcessEventPhotosParams"/>.
    /// </summary>
    internal class ProcessingEventPhotosViewStep : ExecuteJobViewStep
    {
        #region Override

        /// <summary>
        /// Configura il job di stampa delle foto evento effettuando le operazioni indicate in
        /// <see cref="OrderViewState.ProcessEventPhotosParams"/>.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override Job GetJob()
        {
            var state = ViewNavigator.ViewState;
            var searchParams = state.SearchEventPhotosParams;
            var processParams = state.ProcessEventPhotosParams;
            var isDemo = Core.LicensedFeatures.Demo;
            // A missing product means a contact sheet is printed instead of single photos.
            var isIndexPrint = processParams.Product == null;
            // The third argument is always true here, while the contact-sheet step reads it from
            // the settings.
            return new ProcessEventPhotosJob(
                searchParams.FoundPhotos,
                processParams.Product,
                true,
                isIndexPrint,
                isDemo)
            {
                IndexPrintTitle = state.Order.IndexPrintTitle
            };
        }

        #endregion
    }
}
