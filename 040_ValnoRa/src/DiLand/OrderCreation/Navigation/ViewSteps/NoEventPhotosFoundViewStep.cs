namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using System.Collections.Generic;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewStateParams;

    /// <summary>
    /// Step di vista per avvisare l'utente che non sono state trovate foto evento.
    /// </summary>
    internal class NoEventPhotosFoundViewStep : NextOperationViewStep
    {
        #region Override

        /// <summary>
        /// Indica se attivare questa vista come parte del percorso di invio corrente.
        /// </summary>
        /// <returns>il metodo può restituire <b>true</b> o <b>false</b></returns>
        protected override bool Display()
        {
            // The step is shown only when the search found nothing.
            return ViewNavigator.ViewState.SearchEventPhotosParams.FoundPhotos.Count == 0;
        }

        /// <summary>
        /// Restituisce il messaggio da visualizzare.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override string GetMessage()
        {
            return "S_Views_NoEventPhotosFound_Message";
        }

        /// <summary>
        /// Restituisce le voci di menù da presentare all'utente.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            yield return new NextOperationItem("S_Views_NoEventPhotosFound_NewSearch", NewSearch);
            yield return new NextOperationItem("S_Views_NoEventPhotosFound_ModifySearch", ModifySearch);
        }

        /// <summary>
        /// Riavvia il task corrente alla chiusura della vista.
        /// </summary>
        protected override void OnClose()
        {
            // Closing restarts the whole task instead of going back.
            ViewNavigator.RestartTask();
        }

        #endregion

        #region Privati

        /// <summary>
        /// Modifica i criteri di ricerca correnti.
        /// </summary>
        private void ModifySearch()
        {
            ViewNavigator.ActivatePreviousView();
        }

        /// <summary>
        /// Inizializza una nuova ricerca.
        /// </summary>
        private void NewSearch()
        {
            // A new search discards every criterion by replacing the parameters object before
            // returning to the search view.
            ViewNavigator.ViewState.SearchEventPhotosParams = new SearchEventPhotosParams();
            ViewNavigator.ActivatePreviousView();
        }

        #endregion
    }
}
