/*
 * Distinguishes insertion from removal of removable media.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public enum RemovableMediaAction
	{
		Insert,
		Removal
	}
}
