/*
 * When first loaded, opens a loader session for the current order line's pages and shows them in
 * mic ordered by Position; Confirm writes each shown item's Position back to its page and commits
 * the unit of work.
 */
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public partial class SortPagesView : UserControl, IConfirmable
	{
		private bool loaded;

		private MediaLoader pageLoader;

		public SortPagesView()
		{
			InitializeComponent();
			Loaded += WhenLoaded;
		}

		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
			// Loaded can fire again when the control re-enters the visual tree, so this flag stops
			// a second loader and session being created.
			if (loaded)
				return;

			loaded = true;

			var viewNavigator = this.GetViewNavigator<OrderViewState>();

			pageLoader = new MediaLoader(0);
			pageLoader.Start();
			pageLoader.BeginSession(new OrderPageMediaGroup(null, viewNavigator.ViewState.GetCurrentOrderLine()), true, false);

			mic.Loader = pageLoader;
			mic.ApplyFilter(pageLoader.Root);
			// Ascending by Position: for positions 3 and 1 the result is 2, so the item at 1 comes
			// first.
			mic.ApplySort((a, b) => a.Position - b.Position);
			mic.UpdateView(null, false);
		}

		public bool Confirm()
		{
			// Positions must be copied onto the pages before the commit below, or the order is not
			// saved.
			foreach (OrderPageItem pgi in mic.CurrentFilter.GetFilteredItems())
			{
				pgi.Page.Position = pgi.Position;
			}

			var vs = this.GetViewNavigator<OrderViewState>();
			vs.ViewState.UnitOfWork.CommitChanges();

			return true;
		}
	}
}
