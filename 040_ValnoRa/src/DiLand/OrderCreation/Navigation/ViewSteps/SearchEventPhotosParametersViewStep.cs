/*
 * Order view step that shows SearchEventPhotosParamsView and passes it the navigator; the title
 * falls back to a fixed string when the constructor gets null.
 */
using System.Windows;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SearchEventPhotosParametersViewStep : OrderViewStep
    {
        public SearchEventPhotosParametersViewStep(string title = null)
        {
            this.Title = title ?? "S_Views_SearchEventPhotosParameters_Title";
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new SearchEventPhotosParamsView(this.ViewNavigator);
        }
    }
}
