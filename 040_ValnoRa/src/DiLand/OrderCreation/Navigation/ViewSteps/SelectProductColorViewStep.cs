/*
 * Lets the user pick a color for the current product. The step is shown only when the product has
 * colors, and the options come from its color presentation category. A selection stores the color,
 * copies it onto the matching order lines and sets the texture-only flags.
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
	class SelectProductColorViewStep : SelectOptionViewStep
	{
		public SelectProductColorViewStep()
		{
			Title = "S_Views_SelectProductColor_Title";
		}

		protected override void AddOptions(Action<Option> add)
		{
			Product product = ViewNavigator.ViewState.Product;
			AddOptionsFromPresentationCategory(add, product.ColorPresentationCategory);
		}

		protected override bool Display()
		{
			return ViewNavigator.ViewState.Product.HasColors;
		}

		protected override void SelectOption(object argument)
		{

			// Both flags are cleared first, so a texture-only setting from an earlier color does
			// not carry over to one without it.
			ViewNavigator.ViewState.SelectNoImage = false;
			ViewNavigator.ViewState.SelectTextureOnly = false;

			// A non-ProductColor argument becomes null through `as`, and the null is then written
			// to the order lines too.
			ViewNavigator.ViewState.ProductColor = argument as ProductColor;
            var nav = ViewNavigator;
			// Only lines whose CurrentOrderLineGuid equals the state's current GUID take the
			// color, which can be several lines or none.
			foreach(OrderLine item in nav.ViewState.Order.Lines)
			{
                if (item.CurrentOrderLineGuid == nav.ViewState.CurrentOrderLineGuid)
                {
                    item.Color = ViewNavigator.ViewState.ProductColor;
                }
			}
			// A texture-only color turns on both the no-image and texture-only selections.
			if (ViewNavigator.ViewState.ProductColor != null && ViewNavigator.ViewState.ProductColor.SupportsTextureOnly)
			{				
				ViewNavigator.ViewState.SelectNoImage = true;
				ViewNavigator.ViewState.SelectTextureOnly = true;
			}
			ViewNavigator.ActivateNextView();
		}
	}
}
