/*
 * Sets photo adding as disabled, adding end-user photos, or adding event photos.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public enum AddPhotosStrategy
	{
		Disabled,
		AddEndUserPhotos,
		AddEventPhotos
	}
}
