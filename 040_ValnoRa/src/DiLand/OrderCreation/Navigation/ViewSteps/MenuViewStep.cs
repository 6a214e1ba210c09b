/*
 * Order step that hosts a MenuView for the given menu identifier and always hides the button that
 * would activate the next view.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    public class MenuViewStep : OrderViewStep
    {
        private readonly string menuId;

        public MenuViewStep(string title, string menuId)
        {
            Title = title;
            this.menuId = menuId;
            ForceHideActivateNextViewButton = true;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new MenuView(menuId);
        }
    }
}
