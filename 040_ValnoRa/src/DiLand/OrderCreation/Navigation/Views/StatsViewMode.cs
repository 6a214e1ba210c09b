/*
 * Picks the statistics view mode: kiosk or fun.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public enum StatsViewMode
	{
		Kiosk,
		Fun
	}
}
