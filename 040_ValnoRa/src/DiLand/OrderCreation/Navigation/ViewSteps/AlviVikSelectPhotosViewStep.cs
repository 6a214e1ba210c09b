using System.Windows;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// On AlviVik systems, the choice of country, document and photo for international passport
    /// photos (where other systems show the two parameter steps).
    /// </summary>
    internal class AlviVikSelectPhotosViewStep : OrderViewStep
    {
        public AlviVikSelectPhotosViewStep()
        {
            Title = "S_Views_SelectInternationalPassportPhotosParams_Title";
        }

        protected override bool Display()
        {
            return ViewNavigator.ViewState.Product is InternationalPassportPhotoProduct;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new AlviVikSelectPhotosView();
        }
    }
}
