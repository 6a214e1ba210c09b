/*
 * Shows a disclaimer message with a single OK button before continuing, but only for quick book
 * products that have a slitter on a Brameren lab system. Going back, the common operations and the
 * next-view button are all suppressed. Advancing therefore goes through the OK item, which calls
 * ActivateNextView.
 */
using System.Collections.Generic;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class ShowProductsWithSlitterDisclaimerViewStep : NextOperationViewStep
    {
        public ShowProductsWithSlitterDisclaimerViewStep()
        {
            DisplayButtonBar = true;
            ForceHideActivateNextViewButton = true;
        }

        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        public override bool DisplayGoingBack()
        {
            return false;
        }

        protected override bool Display()
        {
            OrderViewState orderViewState = ViewNavigator.ViewState;
            Product product = orderViewState.Product;
            // A slitter value of 0 or below counts as none. For example, 0 hides the step, while 1
            // shows it if the other two checks also pass.
            bool hasSlitter = product.GetSlitter()  > 0;

            return DiLandApp.Core.SystemSettings.IsBramerenLab &&
                hasSlitter &&
                product is QuickBookProduct;

        }

        protected override string GetMessage()
        {
            return "S_Views_ShowProductsWithSlitterDisclaimerViewStep_Message";
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            yield return new NextOperationItem(
                "S_Texts_OK",
                ViewNavigator.ActivateNextView);
        }
    }
}
