/*
 * Shows the full country and document picker for international passport photo products while
 * InternationalPassportPhotosParams is still null. That is the case after the other-countries
 * option of SelectInternationalPassportPhotosParamsViewStep is picked. Once the params are set,
 * this step is skipped.
 */
using System.Windows;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectInternationalPassportPhotosAllCountriesParamsViewStep : OrderViewStep
    {
        public SelectInternationalPassportPhotosAllCountriesParamsViewStep()
        {
            Title = "S_Views_SelectInternationalPassportPhotosParams_Title";
        }

        protected override bool Display()
        {
            return ViewNavigator.ViewState.Product is InternationalPassportPhotoProduct && ViewNavigator.ViewState.InternationalPassportPhotosParams == null;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new SelectInternationalPassportPhotosParamsView();
        }
    }
}
