namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using System.Windows;

    /// <summary>
    /// Step di vista per richiedere il titolo della provinatura.
    /// </summary>
    internal class InsertIndexPrintTitleViewStep : InputValueViewStep
    {
        #region Costruttori

        public InsertIndexPrintTitleViewStep()
        {
            Title = "Titolo della provinatura";
        }

        #endregion

        #region From InputValueViewStep

        /// <summary>
        /// Restituisce l'intestazione da mostrare per il vincolo.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override string GetHeader()
        {
            return "titolo della provinatura";
        }

        /// <summary>
        /// Gestisce il titolo inserito dall'utente.
        /// </summary>
        /// <param name="owner">la vista grafica principale</param>
        /// <param name="value">l'eventuale libero inserito dall'utente</param>
        /// <returns>il metodo deve restituire <b>true</b> soltanto se il valore è considerato accettabile, altrimenti
        /// questa vista rimarrà visibile all'utente</returns>
        protected override bool OnInputValue(DependencyObject owner, string value)
        {
            // Any value is accepted, including null or empty, and is written to the order's
            // contact-sheet title.
            ViewNavigator.ViewState.Order.IndexPrintTitle = value;
            return true;
        }

        #endregion
    }
}
