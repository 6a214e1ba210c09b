/*
 * Order step showing SelectEventPhotoTagsView, displayed only when the current event supports
 * event tags.
 */
using System.Windows;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectEventPhotoTagsViewStep : OrderViewStep
    {
        public SelectEventPhotoTagsViewStep()
        {
            this.Title = "S_Views_SelectEventPhotoTags_Title";
        }

        protected override bool Display()
        {
            return this.ViewNavigator.ViewState.Event.SupportsEventTags;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new SelectEventPhotoTagsView();
        }
    }
}
