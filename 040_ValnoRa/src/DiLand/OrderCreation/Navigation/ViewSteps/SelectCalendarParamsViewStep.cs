/*
 * Shows the calendar parameters view for dynamic calendar products. When the view state's language
 * is "he", the step is hidden whatever the product. Each request builds a new
 * SelectCalendarParamsView.
 */
using System.Windows;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectCalendarParamsViewStep : OrderViewStep
    {
        public SelectCalendarParamsViewStep()
        {
            Title = "S_Views_SelectCalendarParams_Title";
        }

        protected override bool Display()
        {
            if (ViewNavigator.ViewState.Language.Equals("he"))
            {
                return false;
            }

            return ViewNavigator.ViewState.Product.IsDynamicCalendar;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new SelectCalendarParamsView();
        }
    }
}
