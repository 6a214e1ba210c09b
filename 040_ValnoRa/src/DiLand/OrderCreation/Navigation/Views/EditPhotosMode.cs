/*
 * Distinguishes ordering photos from only editing them.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public enum EditPhotosMode
	{
		OrderPhotos,
		EditPhotos
	}
}
