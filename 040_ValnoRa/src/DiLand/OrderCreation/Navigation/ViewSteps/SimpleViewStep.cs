/*
 * Order step built from a title, a flag and a content factory. The flag decides whether the
 * built-in next button is shown, and the factory is invoked each time GetOrderContent runs.
 */
using System;
using System.Windows;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SimpleViewStep : OrderViewStep
    {
        private readonly Func<FrameworkElement> createOrderContent;

        public SimpleViewStep(string title, bool canActivateNextView, Func<FrameworkElement> createOrderContent)
        {
            this.Title = title;
            // The flag is stored inverted, so passing false hides the built-in next button.
            this.ForceHideActivateNextViewButton = !canActivateNextView;
            this.createOrderContent = createOrderContent;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return this.createOrderContent.Invoke();
        }
    }
}
