/*
 * Tells how photos are added: a new source, the current source, a new social network album, or a
 * new event.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	public enum AddPhotosMode
	{
		NewPhotoSource,
		CurrentPhotoSource,
		NewSocialNetworkAlbum,
		NewEvent
	}
}
