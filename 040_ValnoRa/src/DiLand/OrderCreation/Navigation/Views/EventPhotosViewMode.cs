/*
 * Gives the event photos view state: idle, select, edit, or slideshow.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public enum EventPhotosViewMode
	{
		Idle,
		Select,
		Edit,
		Slideshow
	}
}
