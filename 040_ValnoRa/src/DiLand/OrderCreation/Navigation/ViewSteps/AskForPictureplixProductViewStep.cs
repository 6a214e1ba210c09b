using System.Collections.Generic;
using System.Linq;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Among the final questions: offers the partner's product when one is set up and the order
    /// has none yet. Yes goes through the partner's steps (AddPictureplixProductViewTask) first.
    /// </summary>
    internal class AskForPictureplixProductViewStep : NextOperationViewStep
    {
        public AskForPictureplixProductViewStep()
        {
            Title = "S_Views_AskForPictureplixProduct_Title";
            ForceHideActivateNextViewButton = true;
        }

        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        protected override bool Display()
        {
            var order = ViewNavigator.ViewState.Order;
            return order != null && !order.Lines.Any(x => x.Product is PictureplixProduct)
                && DomainHelper.GetAllProducts(order.Session).Any(x => x is PictureplixProduct);
        }

        protected override string GetMessage()
        {
            return "S_Views_AskForPictureplixProduct_Message";
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            yield return new NextOperationItem("S_Texts_Yes", () =>
            {
                ViewNavigator.ViewState.HasPictureplix = true;
                ViewNavigator.InsertTask(new AddPictureplixProductViewTask());
                ViewNavigator.ActivateNextView();
            });
            yield return new NextOperationItem("S_Texts_No", () => ViewNavigator.ActivateNextView());
        }
    }
}
