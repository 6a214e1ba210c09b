/*
 * Lets the user pick a theme for a multi-page gadget product. The step is shown only when the
 * product in view state has such themes, and it lists the entries of the product's theme
 * presentation category. The picked theme goes into view state before the next view opens.
 */
using System;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	class SelectMultiPageGadgetProductThemeViewStep : SelectOptionViewStep
	{
		public SelectMultiPageGadgetProductThemeViewStep()
		{
			Title = "S_Views_SelectProductFrame_Title";
		}

		protected override void AddOptions(Action<Option> add)
		{
			AddOptionsFromPresentationCategory(add, ViewNavigator.ViewState.Product.MultiPageGadgetThemePresentationCategory);
		}

		protected override bool Display()
		{
            return ViewNavigator.ViewState.Product.HasMultiPageGadgetThemes;
		}

		protected override void SelectOption(object argument)
		{
			// A direct cast is used here, so an argument that is not a MultiPageGadgetTheme throws
			// rather than storing null.
			ViewNavigator.ViewState.MultiPageGadgetTheme = (MultiPageGadgetTheme)argument;
			ViewNavigator.ActivateNextView();
		}
	}
}
