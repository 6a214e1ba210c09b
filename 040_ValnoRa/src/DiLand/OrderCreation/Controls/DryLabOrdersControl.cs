namespace ValnoRa.DiLand.OrderCreation.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Controls;
	using System.Windows.Data;
	using DevExpress.Xpo;
	using ValnoRa.DiLand.Library.Domain;

	/// <summary>
	/// The orders still to be processed: those with a line that has a product but no envelope yet,
	/// or a paused line. The search keeps the orders whose number or end user name contain the
	/// text.
	/// </summary>
	public class DryLabOrdersControl : UserControl, IDryLabOrders
	{
		private readonly ListView ordersListView = new ListView();

		private List<Order> orders = new List<Order>();

		private string searchText = string.Empty;

		public DryLabOrdersControl()
		{
			var grid = new GridView();
			foreach (string column in new[] { "Number", "Date", "EndUserName", "Products" })
			{
				grid.Columns.Add(new GridViewColumn { Header = column, DisplayMemberBinding = new Binding(column) });
			}

			ordersListView.View = grid;
			Content = ordersListView;
			Loaded += (sender, e) => ReloadAllOrders();
		}

		public void ApplyTextSearch(string text)
		{
			searchText = text ?? string.Empty;
			ordersListView.ItemsSource = orders.Where(x => x.Number.ToString().Contains(searchText)
				|| (x.EndUserName ?? string.Empty).IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
		}

		public void ReloadAllOrders()
		{
			orders = DomainHelper.GetOrders(new Session())
				.Where(order => order.Lines.Any(line => (line.Product != null && line.OrderEnvelope == null) || line.IsPaused))
				.OrderBy(x => x.Number).ToList();
			ApplyTextSearch(searchText);
		}
	}
}
