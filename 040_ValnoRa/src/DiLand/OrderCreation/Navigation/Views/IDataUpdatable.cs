/*
 * Declares a single parameterless UpdateData call, with no return value, for refreshing data.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public interface IDataUpdatable
	{
		void UpdateData();
	}
}
