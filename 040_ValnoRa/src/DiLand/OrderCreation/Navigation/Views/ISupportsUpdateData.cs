/*
 * Declares a single parameterless UpdateData call with no return value.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public interface ISupportsUpdateData
	{
		void UpdateData();
	}
}
