/*
 * Asks for a photo book title as a single text value and stores it in the shared view state. The
 * step is skipped when the chosen quick book theme names a model. Otherwise it shows when the
 * product requires the title or makes it optional. The prefilled text is the title already held in
 * the state, and GetMaxLength returns 40.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class InsertPhotoBookTitleViewStep : InputValueViewStep
    {
        public InsertPhotoBookTitleViewStep()
        {
            Title = "S_Views_InsertPhotoBookTitle_Title";
        }

        protected override bool Display()
        {
            var state = ViewNavigator.ViewState;
            if (state.QuickBookTheme != null && Base.StringUtils.HasContent(state.QuickBookTheme.Model))
            {
                return false;
            }

            var requiresPhotoBookTitle = ViewNavigator.ViewState.Product.RequiresPhotoBookTitle;
            return requiresPhotoBookTitle == YesNoOptional.Yes || requiresPhotoBookTitle == YesNoOptional.Optional;
        }

        protected override string GetDefaultValue()
        {
            return ViewNavigator.ViewState.PhotoBookTitle;
        }

        protected override string GetHeader()
        {
            return  "S_Views_InsertPhotoBookTitle_Header";
        }

        protected override int GetMaxLength()
        {
            return 40;
        }

        /// <summary>
        /// A blank value is rejected only when the title is required, so an optional title accepts
        /// an empty string. Both paths return false, and only the accepted path stores the value
        /// and calls ActivateNextView itself.
        /// </summary>
        protected override bool OnInputValue(System.Windows.DependencyObject owner, string value)
        {
            var valueIsMissing = ViewNavigator.ViewState.Product.RequiresPhotoBookTitle == YesNoOptional.Yes;
            if (valueIsMissing && string.IsNullOrEmpty(value))
            {
                ViewUtils.DisplayMessage(owner, "S_Views_InsertPhotoBookTitle_ValueIsMissing");
                return false;
            }

            ViewNavigator.ViewState.PhotoBookTitle = value;
            ViewNavigator.ActivateNextView();
            return false;
        }
    }
}
