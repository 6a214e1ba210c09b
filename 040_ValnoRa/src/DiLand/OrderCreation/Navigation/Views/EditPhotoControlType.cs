/*
 * Picks the edit photo control: normal, passport photo, or biometric passport photo.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public enum EditPhotoControlType
	{
		Normal,
		PassportPhoto,
		BiometricPassportPhoto
	}
}
