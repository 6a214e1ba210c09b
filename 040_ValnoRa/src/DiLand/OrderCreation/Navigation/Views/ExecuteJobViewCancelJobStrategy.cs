/*
 * Tells how cancelling a job behaves: not supported, continue, or cancel the operation.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public enum ExecuteJobViewCancelJobStrategy
	{
		NotSupported,
		Continue,
		CancelOperation
	}
}
