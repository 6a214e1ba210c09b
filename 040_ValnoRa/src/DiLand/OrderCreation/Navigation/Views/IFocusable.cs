/*
 * Declares a single OnFocused callback with no parameters and no return value.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public interface IFocusable
	{
		void OnFocused();
	}
}
