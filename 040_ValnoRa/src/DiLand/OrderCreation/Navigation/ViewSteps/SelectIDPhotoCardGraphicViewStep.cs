using System;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Offers the ID photo card graphics the product accepts, from the theme's graphics or the
    /// default ones; shown before or after the photo selection, as the theme asks.
    /// </summary>
    internal class SelectIDPhotoCardGraphicViewStep : SelectOptionViewStep
    {
        public SelectIDPhotoCardGraphicViewStep()
        {
            Title = "S_Views_SelectIDPhotoCardGraphic_Title";
            IsBeforePhotoSelection = true;
        }

        public bool IsBeforePhotoSelection { get; set; }

        protected override void AddOptions(Action<Option> add)
        {
            var product = ViewNavigator.ViewState.Product;
            AddOptionsFromPresentationCategory(add, GetPresentationCategory(), x => !(x is IDPhotoCardGraphic) || product.AcceptIDPhotoCardGraphic((IDPhotoCardGraphic)x));
        }

        protected override bool Display()
        {
            var state = ViewNavigator.ViewState;
            if (!state.ShowIDPhotoCardGraphicViewSteps)
            {
                return false;
            }
            var beforePhotos = state.QuickBookTheme == null || state.QuickBookTheme.SelectIDPhotoCardGraphicBeforePhotos;
            return beforePhotos == IsBeforePhotoSelection && GetPresentationCategory() != null;
        }

        protected override void SelectOption(object argument)
        {
            ViewNavigator.ViewState.IDPhotoCardGraphic = argument as IDPhotoCardGraphic;
            ViewNavigator.ActivateNextView();
        }

        private PresentationCategory GetPresentationCategory()
        {
            var state = ViewNavigator.ViewState;
            var theme = state.QuickBookTheme;
            var category = theme != null && theme.HasIDPhotoCardGraphics
                ? theme.IDPhotoCardGraphicPresentationCategory
                : Settings.GetSettings(state.UnitOfWork).DefaultIDPhotoCardGraphicsPresentationCategory;
            return category != null && category.IsValidPresentationCategory() ? category : null;
        }
    }
}
