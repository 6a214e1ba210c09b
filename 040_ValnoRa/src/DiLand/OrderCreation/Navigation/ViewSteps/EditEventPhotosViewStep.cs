namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;
    using System.Windows;

    /// <summary>
    /// Step di vista per modificare le foto di un evento.
    /// </summary>
    internal class EditEventPhotosViewStep : OrderViewStep
    {
        #region Override

        /// <summary>
        /// Restituisce il contenuto grafico delle foto dell'evento.
        /// </summary>
        /// <returns>il metodo non può restituire <b>null</b></returns>
        protected override FrameworkElement GetOrderContent() 
        {
            // A fresh controller is created each time the content is built, so no editing state is
            // carried over between activations.
            return new EditPhotosView(new EditEventPhotosEditPhotosViewController(), false);
        }

        #endregion
    }
}
