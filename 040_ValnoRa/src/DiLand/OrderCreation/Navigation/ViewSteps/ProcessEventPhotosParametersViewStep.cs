namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using System.Windows;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;

    /// <summary>
    /// Step di vista per richiedere i parametri necessari per stampare le foto evento trovate.
    /// </summary>
    internal class ProcessEventPhotosParametersViewStep : OrderViewStep
    {
        #region Costruttori

        public ProcessEventPhotosParametersViewStep()
        {
            // The title is a resource key and must exist in the string resources.
            Title = "S_Views_ProcessEventPhotosParameters_Title";
        }

        #endregion

        #region From OrderViewStep

        /// <summary>
        /// Restituisce il contenuto grafico specifico di questa vista.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override FrameworkElement GetOrderContent()
        {
            return new PrintEventPhotosParamsView();
        }

        #endregion
    }
}
