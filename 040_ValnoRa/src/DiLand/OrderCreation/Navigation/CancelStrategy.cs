/*
 * Lists how a cancel is handled: hidden, cancel the order, quit the application, restart the view
 * task, or close the tab.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation
{
	public enum CancelStrategy
	{
		Hidden,
		CancelOrder,
		QuitApplication,
		RestartViewTask,
		CloseTab
	}
}
