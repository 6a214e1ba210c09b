namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using System.Windows;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;
    using System.Linq;

    /// <summary>
    /// Step di vista per richiedere il titolo da stampare su provini e report.
    /// </summary>
    internal class InsertProcessEventPhotosTitleViewStep : InputValueViewStep
    {
        #region Costruttori

        public InsertProcessEventPhotosTitleViewStep()
        {
            Title = "S_Views_InsertProcessEventPhotosTitle_Title";
        }

        #endregion

        #region From InputValueViewStep

        /// <summary>
        /// Restituisce il gruppo di attivazione della prima foto evento trovata.
        /// </summary>
        /// <returns>il metodo può restituire <b>null</b></returns>
        protected override string GetDefaultValue()
        {
            // Restituisce il gruppo di attivazione della prima foto trovata come suggerimento
            var foundPhoto = ViewNavigator.ViewState.SearchEventPhotosParams.FoundPhotos.FirstOrDefault();
            // With no photos found, an empty string is suggested instead of null.
            if (foundPhoto != null)
            {
                // The group of the first photo is used only as a suggestion for the title.
                return foundPhoto.Group;
            }

            return string.Empty;
        }

        /// <summary>
        /// Restituisce l'intestazione da mostrare per il vincolo.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override string GetHeader()
        {
            return "S_Views_InsertProcessEventPhotosTitle_Header";
        }

        /// <summary>
        /// Gestisce il titolo inserito dall'utente.
        /// </summary>
        /// <param name="owner">la vista grafica principale</param>
        /// <param name="value">l'eventuale titolo inserito dall'utente</param>
        /// <returns>il metodo deve restituire <b>true</b> soltanto se il valore è considerato accettabile, altrimenti
        /// questa vista rimarrà visibile all'utente</returns>
        protected override bool OnInputValue(DependencyObject owner, string value)
        {
            // Restituisce il titolo impostato dall'utente
            ViewNavigator.ViewState.Order.IndexPrintTitle = value;
            // Every input, empty included, is accepted and stored as the order's contact-sheet
            // title, which the print jobs later use.
            return true;
        }

        #endregion
    }
}
