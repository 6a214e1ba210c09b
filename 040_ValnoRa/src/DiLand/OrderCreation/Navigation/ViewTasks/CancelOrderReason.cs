/*
 * Gives why an order was cancelled: by timeout or by explicit cancellation.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	public enum CancelOrderReason
	{
		Timeout,
		Cancelled
	}
}
