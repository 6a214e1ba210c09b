/*
 * Takes a typed code and tries to release an order with it. The code is first matched as an order
 * unlock barcode, then as a DiLand web order barcode. Each match is handed to the enclosing
 * OrderView for verification and processing. The header text is supplied by the caller, and the
 * header bar is hidden.
 */
using System.Windows;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal class ReleaseDiLandWebOrderUsingInputValueViewStep : InputValueViewStep
	{
		private readonly string header;

		public ReleaseDiLandWebOrderUsingInputValueViewStep(string header)
		{
			this.Title = string.Empty;
			this.header = header;
			this.DisplayHeaderBar = false;
		}

		protected override string GetHeader()
		{
			return header;
		}

		protected override bool OnInputValue(DependencyObject owner, string value)
		{
			// With no OrderView ancestor, or with an empty value, nothing happens.
			OrderView orderView = owner.FindAncestor<OrderView>();
			if (orderView != null)
			{
				if (value.HasContent())
				{
					// Each entry opens a new UnitOfWork, which both lookups share.
					UnitOfWork uow = new UnitOfWork();
					Order order = DomainHelper.GetOrderByUnlockBarcode(uow, value);
					if (order != null)
					{
						orderView.VerifyAndProcessOrder(order, true);
					}
					else
					{
						order = DomainHelper.GetDiLandWebOrderByBarcode(uow, value);
						if (order != null)
						{
							orderView.VerifyAndProcessDiLandWebOrder(order);
						}
						else
						{
							// Shown only when neither lookup finds an order.
							ViewUtils.ShowMessage(owner, "S_Texts_CannotFindOrderUsingBarcode");
						}
					}
				}
			}
			// Always false, whether or not an order was found.
			return false;
		}
	}
}
