namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using System.Windows;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Jobs;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;

    /// <summary>
    /// Step di vista per richiedere il gruppo di attivazione delle attivazione delle foto evento da acquisire.
    /// </summary>
    internal class InsertEventPhotoAcquisitionGroupViewStep : InputValueViewStep
    {
        #region Costruttori

        public InsertEventPhotoAcquisitionGroupViewStep()
        {
            Title = "S_Views_InsertEventPhotoAcquisitionGroup_Title";
        }

        #endregion

        #region From ViewStep

        /// <summary>
        /// Indica se attivare questa vista come parte del percorso di invio corrente.
        /// </summary>
        /// <returns>il metodo può restituire <b>true</b> o <b>false</b></returns>
        protected override bool Display() => ViewNavigator.ViewState.Event.SupportsGroups;

        #endregion

        #region From InputValueViewStep

        /// <summary>
        /// Restituisce il gruppo trovato o impostato precedentemente.
        /// </summary>
        /// <returns>il metodo può restituire <b>null</b></returns>
        protected override string GetDefaultValue() => ViewNavigator.ViewState.ImportEventPhotosParams.Group;

        /// <summary>
        /// Restituisce l'intestazione da mostrare per il vincolo.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override string GetHeader()
        {
            return "S_Views_InsertEventPhotoAcquisitionGroup_Header";
        }

        /// <summary>
        /// Gestisce il gruppo inserito dall'utente.
        /// </summary>
        /// <param name="owner">la vista grafica principale</param>
        /// <param name="value">l'eventuale gruppo inserito dall'utente</param>
        /// <returns>il metodo deve restituire <b>true</b> soltanto se il valore è considerato accettabile, altrimenti
        /// questa vista rimarrà visibile all'utente</returns>
        protected override bool OnInputValue(DependencyObject owner, string value)
        {
            // An empty or null group is not accepted at once: the user must confirm, and only then
            // is the group set to an empty string and the navigation advanced.
            if (string.IsNullOrEmpty(value))
            {
                ViewUtils.ShowConfirmation(owner, "S_Views_InsertEventPhotoAcquisitionGroup_ConfirmNoGroup", () =>
                {
                    ViewNavigator.ViewState.ImportEventPhotosParams.Group = string.Empty;
                    ViewNavigator.ActivateNextView();
                });
                // Returning false keeps the view open while the confirmation is pending; the
                // confirm callback moves on by itself.
                return false;
            }

            // Restituisce il gruppo impostato dall'utente
            ViewNavigator.ViewState.ImportEventPhotosParams.Group = value;
            return true;
        }

        #endregion
    }
}
