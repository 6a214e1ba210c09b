/*
 * Gives a photo item's bio status: none, ok, warning or error.
 */
namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{

	public enum PhotoItemBioStatus
	{
		None,
		Ok,
		Warning,
		Error
	}
}
