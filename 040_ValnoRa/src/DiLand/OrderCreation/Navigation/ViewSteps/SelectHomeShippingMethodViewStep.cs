/*
 * Lets IsVeryHomeClient systems choose a home shipping method from the presentation category named
 * in the settings, and stores the choice on the order. Buttons left without text get a
 * minimum-price line built from the method's price list.
 */
using System;
using System.Linq;
using System.Text;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectHomeShippingMethodViewStep : SelectOptionViewStep
    {
        public SelectHomeShippingMethodViewStep()
        {
            Title = "S_Views_SelectShippingMethod_Title";
        }

        protected override bool SupportsNullArgument
        {
            get
            {
                return true;
            }
        }

        protected override void AddOptions(Action<Option> add)
        {
            var settings = Settings.GetSettings(ViewNavigator.ViewState.UnitOfWork);
            AddOptionsFromPresentationCategory(add, settings.DefaultHomeShippingMethodPresentationCategory);
        }

        protected override bool Display()
        {
            return DiLandApp.Core.SystemSettings.IsVeryHomeClient;
        }

        protected override ValnoRa.Base.ButtonContentContext GetUpdatedButtonContentContext(PresentationItem sourceItem, ValnoRa.Base.ButtonContentContext defaultContext)
        {
            var afterAdd = base.GetUpdatedButtonContentContext(sourceItem, defaultContext);

            // Only home shipping methods whose content is still empty after the base call are
            // filled; a method with no prices keeps its empty content.
            if (sourceItem is HomeShippingMethod && afterAdd.Content.IsNullOrEmpty())
            {
                var shippingMethod = (HomeShippingMethod)sourceItem;
                string minPricePattern = ViewNavigator.ViewState.LocManager.GetString("S_Views_SelectProduct_MinPricePattern");
                if (shippingMethod.Prices.Count > 0)
                {
                    // For prices 4.50 and 7.00, the minimum 4.50 is formatted as currency and
                    // inserted into the localized pattern.
                    string minPrice = shippingMethod.Prices.Min(x => x.Price).ToString("C");
                    afterAdd.Content = string.Format(minPricePattern, minPrice);
                }
            }

            return afterAdd;
        }

        protected override void SelectOption(object argument)
        {
            // A null argument casts to null and clears the order's home shipping method, which
            // leaves SelectHomePaymentMethodViewStep offering only pay in the shop.
            ViewNavigator.ViewState.Order.HomeShippingMethod = (HomeShippingMethod)argument;

            base.ViewNavigator.ActivateNextView();
        }
    }
}
