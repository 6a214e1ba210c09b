/*
 * Lets the user pick a quick book theme, or an images-as-backgrounds mode, and writes the choice
 * to the view state. GetPresentationCategory picks the theme category by priority, and both
 * Display and AddOptions depend on it. Options come first from the product's model category and
 * then from that theme category, each filtered by the product's IsValidQuickBookTheme. The
 * UseImagesAsBackgrounds flag set here later makes SelectBackgroundViewStep hide itself.
 */
using System;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectQuickBookThemeViewStep : SelectOptionViewStep
    {
        public SelectQuickBookThemeViewStep()
        {
            Title = "S_Views_SelectQuickBookTheme_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            var product = ViewNavigator.ViewState.Product;
            var category = GetPresentationCategory();
            if (category != null)
            {
                var settings = Settings.GetSettings(category.UnitOfWork);
                var themes = category.GetAllChildrenByType<QuickBookTheme>(false).ToList();
                // The images-as-backgrounds entry is offered only when at least one theme lacks ID
                // photo card graphics. With no themes, All returns true, so the entry is not
                // offered.
                var displayImageBackground = !themes.All(x => x.HasIDPhotoCardGraphics);
                if (product is RetroPrintProduct)
                {
                    displayImageBackground = false;
                }

                // Images as background support
                if (DiLandApp.Core.Features.UseImagesAsBackgroundsInSelectQuickBookTheme)
                {
                    // The entry is also suppressed by the nobackimages program tag and by
                    // IsGalvorioOrWelsalio. Its null argument is what SelectOption treats as
                    // images-as-backgrounds.
                    if (displayImageBackground && !DiLandApp.Core.Settings.HasProgramTag("nobackimages") && !DiLandApp.Core.SystemSettings.IsGalvorioOrWelsalio)
                    {
                        add(new Option("UseImagesAsBackgroundsButtonStyle", null));
                    }    
                }
                
                // Model
                if (product.QuickBookModelPresentationCategory != null)
                {
                    // Model options are added only inside the category check. A product whose
                    // Display passed only because of its model category therefore lists nothing
                    // when no theme category is found.
                    AddOptionsFromPresentationCategory(add, product.QuickBookModelPresentationCategory, obj => product.IsValidQuickBookTheme(obj as QuickBookTheme));
                }

                // Graphics
                AddOptionsFromPresentationCategory(add, category, obj => product.IsValidQuickBookTheme(obj as QuickBookTheme));
            }
        }

        protected override bool Display()
        {
            var state = ViewNavigator.ViewState;
            
            var product = state.Product;
            if (product != null && !product.SupportsQuickBookThemes)
            {
                return false;
            }
            // A valid model category shows the step even when the flexy layout mode is not
            // PrintOrFrame.
            if (product != null && product.QuickBookModelPresentationCategory != null && product.QuickBookModelPresentationCategory.IsValidPresentationCategory())
            {
                return true;
            }

            // Without a product there are no themes to offer (AddOptions reads the product), so
            // the step is not shown.
            return product != null && product.GetProductFlexyLayoutMode() == ProductFlexyLayoutMode.PrintOrFrame && GetPresentationCategory() != null;
        }

        protected override void SelectOption(object argument)
        {
            // Theme and images-as-backgrounds exclude each other: each branch sets one and clears
            // the other.
            if (argument == null)
            {
                // Use background image
                ViewNavigator.ViewState.QuickBookTheme = null;
                ViewNavigator.ViewState.UseImagesAsBackgrounds = true;
            }
            else
            {
                ViewNavigator.ViewState.QuickBookTheme = (QuickBookTheme)argument;
                ViewNavigator.ViewState.UseImagesAsBackgrounds = false;
            }

            ViewNavigator.ActivateNextView();
        }

        private PresentationCategory GetPresentationCategory()
        {
            var state = ViewNavigator.ViewState;
            var settings = Settings.GetSettings(state.UnitOfWork);

            // The product's own theme category is returned without a validity check, unlike the
            // later fallbacks. Perforated poster products next get a category chosen by paper
            // media type.
            if (state.Product != null && state.Product.HasQuickBookThemes)
            {
                return state.Product.QuickBookThemePresentationCategory;
            }

            if (state.Product != null && state.Product.IsPerforated && state.Product is PosterProduct)
            {
                return settings.GetPerforatedQuickBookThemePresentationCategory(state.Product.PaperMediaType);
            }

            // Next comes the per-product-type category, then the settings default, each used only
            // when valid. A null result means there is nothing to offer.
            if (state.Product != null)
            {
                var perProductTypePresentationCategory = state.Product.GetThemePresentationCategoryByProductType();
                if (perProductTypePresentationCategory != null && perProductTypePresentationCategory.IsValidPresentationCategory())
                {
                    return perProductTypePresentationCategory;
                }
            }

            if (settings.DefaultQuickBookThemePresentationCategory != null && settings.DefaultQuickBookThemePresentationCategory.IsValidPresentationCategory())
            {
                return settings.DefaultQuickBookThemePresentationCategory;
            }

            return null;
        }
    }
}
