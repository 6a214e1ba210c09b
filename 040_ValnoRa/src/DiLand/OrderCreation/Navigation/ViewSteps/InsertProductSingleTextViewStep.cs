/*
 * Collects free multiline text for products that require a single text, prefilling it from
 * ProductSingleText in the view state and writing it back there. The header is empty and the step
 * shows a notes icon.
 */
using System.Windows.Media.Imaging;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class InsertProductSingleTextViewStep : InputValueViewStep
    {
        public InsertProductSingleTextViewStep()
        {
            Title = "S_Views_InsertProductSingleText_Title";
        }

        protected override bool Display()
        {
            var product = ViewNavigator.ViewState.Product;
            return product != null && product.RequiresSingleText;
        }

        protected override string GetDefaultValue()
        {
            return ViewNavigator.ViewState.ProductSingleText;
        }

        protected override string GetHeader()
        {
            return string.Empty;
        }

        protected override BitmapSource GetIcon()
        {
            return GetImageHelper.GetImage("Icons", "Notes.png");
        }

        protected override InputValueType GetInputValueType()
        {
            return InputValueType.Multiline;
        }

        /// <summary>
        /// Any value is stored, including an empty one. Unlike the title step, this returns true
        /// and does not call ActivateNextView itself.
        /// </summary>
        protected override bool OnInputValue(System.Windows.DependencyObject owner, string value)
        {
            ViewNavigator.ViewState.ProductSingleText = value;
            return true;
        }
    }
}
