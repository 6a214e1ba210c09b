/*
 * Classifies an order by content: none, text only, photo only, or photo and text.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation
{
	public enum GalvorioOrderType
	{
		None,
		TextOnly,
		PhotoOnly,
		PhotoAndText
	}
}
