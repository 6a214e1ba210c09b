/*
 * Chooses whether a new task starts in the current tab or in a new one.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation
{
	public enum NewTaskStrategy
	{
		StartInCurrentTab,
		StartInNewTab
	}
}
