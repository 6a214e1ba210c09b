namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using System.Windows;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Jobs;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;

    /// <summary>
    /// Step di vista per richiedere il nome di attivazione delle attivazione delle foto evento da acquisire.
    /// </summary>
    internal class InsertEventPhotoAcquisitionNameViewStep : InputValueViewStep
    {
        #region Costruttori

        public InsertEventPhotoAcquisitionNameViewStep()
        {
            Title = "S_Views_InsertEventPhotoAcquisitionName_Title";
        }

        #endregion

        #region From ViewStep

        /// <summary>
        /// Indica se attivare questa vista come parte del percorso di invio corrente.
        /// </summary>
        /// <returns>il metodo può restituire <b>true</b> o <b>false</b></returns>
        protected override bool Display() => ViewNavigator.ViewState.Event.RequiresPhotoAcquisitionName;

        #endregion

        #region From InputValueViewStep

        /// <summary>
        /// Restituisce il nome di attivazione trovato o impostato precedentemente.
        /// </summary>
        /// <returns>il metodo può restituire <b>null</b></returns>
        protected override string GetDefaultValue() => ViewNavigator.ViewState.ImportEventPhotosParams.Name;

        /// <summary>
        /// Restituisce l'intestazione da mostrare per il vincolo.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override string GetHeader()
        {
            return "S_Views_InsertEventPhotoAcquisitionName_Header";
        }

        /// <summary>
        /// Gestisce il nome di attivazione inserito dall'utente.
        /// </summary>
        /// <param name="owner">la vista grafica principale</param>
        /// <param name="value">l'eventuale nome di attivazione gruppo inserito dall'utente</param>
        /// <returns>il metodo deve restituire <b>true</b> soltanto se il valore è considerato accettabile, altrimenti
        /// questa vista rimarrà visibile all'utente</returns>
        protected override bool OnInputValue(DependencyObject owner, string value)
        {
            // An empty or null name needs explicit confirmation, after which an empty string is
            // stored instead of null and the next view is activated.
            if (string.IsNullOrEmpty(value))
            {
                ViewUtils.ShowConfirmation(owner, "S_Views_InsertEventPhotoAcquisitionName_ConfirmNoName", () =>
                {
                    ViewNavigator.ViewState.ImportEventPhotosParams.Name = string.Empty;
                    ViewNavigator.ActivateNextView();
                });
                // False keeps this view visible; without confirmation the user stays here and the
                // name is left unchanged.
                return false;
            }

            // Restituisce il nome impostato dall'utente
            ViewNavigator.ViewState.ImportEventPhotosParams.Name = value;
            return true;
        }

        #endregion
    }
}
