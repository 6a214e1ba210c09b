/*
 * Lists the three outcomes of the order summary confirmation: checkout, add to cart, or cancel.
 */
namespace ValnoRa.DiLand.OrderCreation.Controls
{
	public enum LanrenexOrderSummaryConfirmationControlResult
	{
		Checkout,
		AddToCart,
		Cancel
	}
}
