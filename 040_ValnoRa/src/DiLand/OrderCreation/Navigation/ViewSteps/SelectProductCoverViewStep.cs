/*
 * Lets the user pick a cover for the current product. The step is shown only when the product has
 * covers, and the options come from its cover presentation category. The picked cover is stored in
 * view state before moving on. Unlike the color and size steps, the order lines are not changed
 * here.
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
    class SelectProductCoverViewStep : SelectOptionViewStep
    {
        public SelectProductCoverViewStep()
        {
            Title = "S_Views_SelectProductCover_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            Product product = ViewNavigator.ViewState.Product;
            AddOptionsFromPresentationCategory(add, product.CoverPresentationCategory);
        }

        protected override bool Display()
        {
            return ViewNavigator.ViewState.Product.HasCovers;
        }


        protected override void SelectOption(object argument)
        {
            // A non-ProductCover argument is stored as null rather than throwing.
            ViewNavigator.ViewState.ProductCover = argument as ProductCover;
            ViewNavigator.ActivateNextView();
        }
    }
}
