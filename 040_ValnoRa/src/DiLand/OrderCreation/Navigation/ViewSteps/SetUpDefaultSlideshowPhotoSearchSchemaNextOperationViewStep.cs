/*
 * Next-operation view step type that declares no members of its own and takes all behaviour from
 * NextOperationViewStep.
 */
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewStateParams;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SetUpDefaultSlideshowPhotoSearchSchemaNextOperationViewStep : NextOperationViewStep
    {
    }
}
