using ValnoRa.ZenmeNix.OrderCreation.Navigation.Views;
using ValnoRa.Base.WindowsApp.Navigation;
using System.Windows;
using ValnoRa.ZenmeNix.OrderCreation.Misc.PresentationControllers;

namespace ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Generic editor step for a presentation category, driven by the caller's controller.
    /// </summary>
    internal class EditPresentationCategoryViewStep : OrderViewStep
    {
        private readonly PresentationController controller;

        /// <summary>
        /// The controller is stored as given and passed to every view this step builds.
        /// </summary>
        public EditPresentationCategoryViewStep(string title, PresentationController controller)
        {
            Title = title;
            ForceHideActivateNextViewButton = true;
            this.controller = controller;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new EditPresentationCategoryView(controller);
        }
    }
}
