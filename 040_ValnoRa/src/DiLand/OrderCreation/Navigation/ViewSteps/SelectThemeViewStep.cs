/*
 * Lets the user pick a product theme from the product's theme category and stores it together with
 * its server-side code. The step shows whenever the product has themes.
 */
using System;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectThemeViewStep : SelectOptionViewStep
    {
        public SelectThemeViewStep()
        {
            Title = "Scegli il tema";
        }

        /// <summary>
        /// When PassThrough runs, any theme chosen earlier is cleared after the base handling.
        /// </summary>
        public override void PassThrough()
        {
            base.PassThrough();
            ViewNavigator.ViewState.ProductTheme = null;
        }

        protected override void AddOptions(Action<Option> add)
        {
            var product = ViewNavigator.ViewState.Product;
            AddOptionsFromPresentationCategory(add, product.ThemePresentationCategory);
        }

        protected override bool Display()
        {
            return ViewNavigator.ViewState.Product.HasThemes;
        }

        protected override void SelectOption(object argument)
        {
            var theme = (ProductTheme)argument;
            ViewNavigator.ViewState.ProductTheme = theme;
            // CalmelioGraphics is set from the theme's ServerSideCode at the same time as the
            // theme itself.
            ViewNavigator.ViewState.CalmelioGraphics = theme.ServerSideCode;
            ViewNavigator.ActivateNextView();
        }
    }
}
