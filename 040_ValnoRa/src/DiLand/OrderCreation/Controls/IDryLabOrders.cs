/*
 * Declares two operations: reload every order, and filter orders by search text.
 */
namespace ValnoRa.DiLand.OrderCreation.Controls
{
	public interface IDryLabOrders
	{
		void ReloadAllOrders();

		void ApplyTextSearch(string text);
	}
}
