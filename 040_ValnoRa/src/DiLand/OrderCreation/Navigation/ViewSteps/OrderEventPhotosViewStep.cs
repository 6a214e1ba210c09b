namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;
    using System.Windows;

    /// <summary>
    /// Step di vista per mostrare all'utente le ultime foto dell'evento ordinate per data di acquisizione.
    /// </summary>
    internal class OrderEventPhotosViewStep : OrderViewStep
    {
        #region Override

        /// <summary>
        /// Restituisce il contenuto grafico per le ultime foto.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override FrameworkElement GetOrderContent() 
        {
            // The second argument enables a mode that the editing step does not use.
            return new EditPhotosView(new OrderEventPhotosEditPhotosViewController(), true);
        }

        #endregion
    }
}
