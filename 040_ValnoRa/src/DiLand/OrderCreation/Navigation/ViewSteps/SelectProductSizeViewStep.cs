/*
 * Lets the user pick a size for the current product. The step is shown only when the product has
 * sizes, and the options come from its size presentation category. The chosen size is stored in
 * view state and copied to every order line whose CurrentOrderLineGuid matches the current one,
 * and then the next view is opened.
 */
using System;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using PaperMediaType = ValnoRa.DiLand.Library.Domain.PaperMediaType;


namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SelectProductSizeViewStep : SelectOptionViewStep
    {
        public SelectProductSizeViewStep()
        {
            Title = "S_Views_SelectProductSize_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            Product product = ViewNavigator.ViewState.Product;
            AddOptionsFromPresentationCategory(add, product.SizePresentationCategory);
        }

        protected override bool Display()
        {
            return ViewNavigator.ViewState.Product.HasSizes;
        }

        protected override void SelectOption(object argument)
        {
            // Through `as`, any argument that is not a ProductSize becomes null, and that null is
            // then copied to the matching lines.
            ViewNavigator.ViewState.ProductSize = argument as ProductSize;
            var nav = ViewNavigator;
			// The lines are matched by GUID rather than by position, so every line that shares the
			// current GUID gets the size.
			foreach(OrderLine item in nav.ViewState.Order.Lines)
			{
                if (item.CurrentOrderLineGuid == nav.ViewState.CurrentOrderLineGuid)
                {
                    item.Size = ViewNavigator.ViewState.ProductSize;
                }
			}		
            ViewNavigator.ActivateNextView();
        }
    }
}
