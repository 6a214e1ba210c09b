/*
 * Replaces all lines of the current order with one line priced for the first selected Doc2Print
 * document. The unit price is the product base price plus the per-page price times the page count.
 * The page count is the number of explicitly chosen pages, or the PDF's page count when none are
 * chosen.
 */
using ValnoRa.Base.Collections;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Helpers;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Linq;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal class CreateDoc2PrintOrderLinesViewStep : ExecuteRelayJobViewStep
	{
		protected override void OnExecute()
		{
			OrderViewState viewState = this.ViewNavigator.ViewState;

			Doc2PrintProduct product = viewState.Doc2PrintProduct;
			// Only the first Doc2PrintItem counts, and First throws if none is selected.
			Doc2PrintItem doc2PrintItem = viewState.SelectedGenericFiles.OfType<Doc2PrintItem>().First();
            
            //Special treatment if pagesToPrint is defined
            int pagesToPrintCount = PdfHelper.GetNumberOfPages(doc2PrintItem.FullFile.FullName);
            if (doc2PrintItem.PagesToPrint.Count > 0)
            {
                pagesToPrintCount = doc2PrintItem.PagesToPrint.Count;
            }

            // Example: base 2.00, 0.10 per page and 5 chosen pages out of a 20-page PDF give 2.50
            // per unit. A quantity of 3 then gives a line price of 7.50.
            decimal unitPrice = product.Price + ((decimal)(pagesToPrintCount)) * product.PricePerPage;
			int quantity = doc2PrintItem.Quantity;

			var uow = viewState.UnitOfWork;
			Order order = viewState.Order;
			order.GenerateOrderNumberAndInfo();
			// Iterates a ToList snapshot, so removing lines does not change the collection being
			// enumerated.
			foreach (var orderLine in order.Lines.ToList())
			{
				order.Lines.Remove(orderLine);
			}

			OrderLine newOrderLine = new OrderLine(uow)
			{
				UnitPrice = unitPrice,
				Price = unitPrice * (decimal)quantity,
				Description = product.Name,
				Quantity = quantity
			};
		    
            order.Lines.Add(newOrderLine);

			// Runs after the new line is added, so the order price is worked out from this single
			// line.
			order.UpdatePrice();
		}
	}
}
