/*
 * Adds the page-editing screen to the order flow. The step shows only when the current product
 * exists and is a composition. Each time content is requested it builds a new EditPagesView.
 */
using System.Windows;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class EditPagesViewStep : OrderViewStep
    {
        public EditPagesViewStep()
        {
            Title = "S_Views_EditPages_Title";
        }

        protected override bool Display()
        {
            return ViewNavigator.ViewState.Product != null && ViewNavigator.ViewState.Product.IsComposition;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new EditPagesView();
        }
    }
}
