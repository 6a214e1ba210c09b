/*
 * Reuses the background selection logic for the cover. It adds a product-level check for cover
 * background support and draws candidates only from the product's cover category, then the
 * settings' default cover category. The choice is stored as ProductCoverBackground rather than
 * ProductBackground.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectCoverBackgroundViewStep : SelectBackgroundViewStep
    {
        public SelectCoverBackgroundViewStep()
        {
            Title = "S_Views_SelectCoverBackground_Title";
        }

        protected override bool Display()
        {
            // Checked before base.Display, which still applies all the theme, graphic and
            // before-photos rules.
            if (!ViewNavigator.ViewState.Product.SupportsCoverBackgrounds)
            {
                return false;
            }
            return base.Display();
        }

        protected override IEnumerable<PresentationCategory> EnumCategories()
        {
            var state = ViewNavigator.ViewState;
            var settings = Settings.GetSettings(state.UnitOfWork);

            if (state.Product != null)
            {
                yield return state.Product.CoverBackgroundPresentationCategory;
            }

            yield return settings.DefaultCoverBackgroundPresentationCategory;
        }

        protected override void SelectOption(object argument)
        {
            ViewNavigator.ViewState.ProductCoverBackground = argument as ProductBackground;
            ViewNavigator.ActivateNextView();
        }
    }
}
