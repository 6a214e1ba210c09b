/*
 * Order step that shows SelectSourceToImportEventPhotosView with the built-in next button hidden.
 */
using System.Windows;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectSourceToImportEventPhotosViewStep : OrderViewStep
    {
        public SelectSourceToImportEventPhotosViewStep()
        {
            this.Title = "S_Views_SelectSourceToImportEventPhotos_Title";
            this.ForceHideActivateNextViewButton = true;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new SelectSourceToImportEventPhotosView();
        }
    }
}
