/*
 * Tells where photos come from: undefined, a directory, a social network, or an event.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
	public enum PhotoSourceMode
	{
		Undefined,
		Directory,
		SocialNetwork,
		Event
	}
}
