/*
 * Declares starting a new order view task under a given header string.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;

namespace ValnoRa.DiLand.OrderCreation.Navigation
{
	public interface IViewTaskOwner
	{
		void StartNewTask(string header, OrderViewTask task);
	}
}
