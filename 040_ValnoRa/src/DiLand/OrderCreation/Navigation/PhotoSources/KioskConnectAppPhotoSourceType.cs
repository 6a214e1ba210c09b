/*
 * Identifies the platform of the connected phone app: Android or iOS.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
	public enum KioskConnectAppPhotoSourceType
	{
		Android,
		iOS
	}
}
