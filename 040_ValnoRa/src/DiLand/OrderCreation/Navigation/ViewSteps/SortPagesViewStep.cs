/*
 * Sets the composition page-ordering title and supplies a new SortPagesView as content on each
 * request.
 */
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SortPagesViewStep : OrderViewStep
    {
        public SortPagesViewStep()
        {
            this.Title = "Metti in ordine le pagine della composizione";
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new SortPagesView();
        }
    }
}
