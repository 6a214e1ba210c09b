namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using System.Collections.Generic;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;
    using ViewTask = ValnoRa.Base.WindowsApp.Navigation.ViewTask<OrderViewState>;

    /// <summary>
    /// Step di vista per elencare le operazioni eseguibili relative alle foto dell'evento sulle quali
    /// si sono appena terminate le operazioni di ritocco così come eseguite dallo step <see cref="EditEventPhotosViewStep"/>.
    /// </summary>
    internal class EditEventPhotosNextOperationViewStep : NextOperationViewStep
    {
        #region Override

        /// <summary>
        /// Restituisce le eventuali operazioni da associare a questa vista.
        /// </summary>
        /// <returns>il metodo può restituire <b>null</b></returns>
        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            // The contact-sheet entry is offered only when the settings enable it, and it always
            // comes before the print entry, so menu order follows the yield order.
            if (Settings.GetSettings().IsIndexPrintOfEventPhotosEnabled)
            {
                yield return new NextOperationItem("stampa i provini", PrintIndexPrint);
            }

            yield return new NextOperationItem("S_Views_NextOperations_PrintPhotos", PrintPhotos);
        }

        #endregion

        #region Privati

        /// <summary>
        /// Stampa il provino dell'evento con le foto appena trovate.
        /// </summary>
        private void PrintIndexPrint()
        {
            // The photos are read when the entry is chosen, not when the menu is built, so they
            // reflect the latest search result in the view state.
            var photos = ViewNavigator.ViewState.SearchEventPhotosParams.FoundPhotos;
            var task = new ProcessIndexPrintOfSpecifiedEventPhotosViewTask(photos);
            ViewNavigator.StartTask(task);
        }

        /// <summary>
        /// Stampa le foto dell'evento appena trovate.
        /// </summary>
        private void PrintPhotos()
        {
            // Same as the contact sheet: the found photos are read at click time, so a later
            // change to the search is picked up.
            var photos = ViewNavigator.ViewState.SearchEventPhotosParams.FoundPhotos;
            var task = new ProcessSpecifiedEventPhotosViewTask(photos);
            ViewNavigator.StartTask(task);
        }

        #endregion
    }
}
