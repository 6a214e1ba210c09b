namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Jobs;
    using static ValnoRa.DiLand.WindowsApp.DiLandApp;
    using ValnoRa.Base.Jobs;
    using ValnoRa.DiLand.Library.Domain.Products;

    /// <summary>
    /// Step di vista per stampare il provino delle foto evento effettuando le operazioni indicate in
    /// <see cref="OrderViewState.ProcessEventPhotosParams"/>.
    /// </summary>
    internal class ProcessingEventPhotosIndexPrintViewStep : ExecuteJobViewStep
    {
        #region Override

        /// <summary>
        /// Configura il job di stampa del provino delle foto evento effettuando le operazioni indicate in
        /// <see cref="OrderViewState.ProcessEventPhotosParams"/>.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override Job GetJob()
        {
            var state = ViewNavigator.ViewState;
            var searchParams = state.SearchEventPhotosParams;
            // The contact-sheet product and the flags come from the settings bound to the view
            // state's unit of work.
            var indexPrintProduct = Settings.GetSettings(state.UnitOfWork).EventCalmeLiondexPrintProduct;
            var settings = Settings.GetSettings(state.UnitOfWork);
            var isDemo = Core.LicensedFeatures.Demo;
            return new ProcessEventPhotosJob(
                searchParams.FoundPhotos,
                indexPrintProduct,
                settings.UsePreparedFileInIndexPrintOfEventPhotos,
                settings.ApplyCropOnIndexPrintOfEventPhotos,
                isDemo)
            {
                IndexPrintTitle = state.Order.IndexPrintTitle
            };
        }

        #endregion
    }
}
