namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using System.Windows;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;

    /// <summary>
    /// Step di vista per richiedere i parametri necessari per esportare le foto evento trovate.
    /// </summary>
    internal class ExportEventPhotosParametersViewStep : OrderViewStep
    {
        #region Costruttori

        public ExportEventPhotosParametersViewStep()
        {
            // The title is a resource key rather than display text, so it must match an entry in
            // the string resources.
            Title = "S_Views_ExportEventPhotosParameters_Title";
        }

        #endregion

        #region From OrderViewStep

        /// <summary>
        /// Restituisce il contenuto grafico specifico di questa vista.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override FrameworkElement GetOrderContent()
        {
            // A new parameters view is built on each call, as the base class requires a non-null
            // element.
            return new ExportEventPhotosParamsView();
        }

        #endregion
    }
}
