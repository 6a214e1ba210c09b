/*
 * Declares a single query that returns the order page items on the current page as an enumerable
 * sequence.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views.ViewPagesControls
{
	public interface IViewPagesControl
	{
		IEnumerable<OrderPageItem> GetCurrentPageItems();
	}
}
