/*
 * Shows the orders waiting to be printed in a grid and lets the user remove one order, all orders,
 * or only the orders in error. Each refresh collects order ids from the print jobs and from the
 * order directories still waiting to be prepared, drops duplicates, and builds one row per order
 * from that order's Order.xml. Built with the startup flag, the view is centred, shows help and
 * the delete buttons, refreshes once on load, and moves the navigator to the next view when no
 * rows are found. Otherwise a timer refreshes the grid every two seconds while the view is loaded.
 * Every removal goes through RemoveOrderFromQueue and is followed by a refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValnoRa.Base.Collections;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.SL.SilverlightApp.Navigation;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using System.Windows.Threading;



namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
	public partial class OrderEnvelopesView
	{
		#region fields
		/// <summary>
		/// Started only when the view is not shown at startup, and stopped in Unloaded.
		/// </summary>
		private readonly DispatcherTimer refresh = new DispatcherTimer();
		private bool isOnApplicationStaturp;
		/// <summary>
		/// Both labels are read in Loaded before the first UpdateData, so the rows always get text
		/// for Status.
		/// </summary>
		private string InErrorText;
		private string InQueueText;
		#endregion

		#region methods
		/// <summary>
		/// The flag decides the layout, whether the grid is polled, and whether an empty queue
		/// skips this view.
		/// </summary>
		public OrderEnvelopesView(bool isOnApplicationStaturp)
		{
			InitializeComponent();
			this.isOnApplicationStaturp = isOnApplicationStaturp;
			Loaded += OrderEnvelopesView_Loaded;
			Unloaded += OrderEnvelopesView_Unloaded;
			SizeChanged += OrderEnvelopesView_SizeChanged;
			refresh.Tick += (ss, ee) => UpdateData();

			if (isOnApplicationStaturp)
			{
				this.main.HorizontalAlignment = HorizontalAlignment.Center;
				this.info.Text = LocManager.GetString("S_Views_IxvonoPrinterQueueDocumentsToPrint_Help");
				this.info.Visibility = Visibility.Visible;
				this.btDeleteOrder.Visibility = this.btDeleteOrders.Visibility = Visibility.Visible;
			}
		}



		private void OrderEnvelopesView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (isOnApplicationStaturp)
			{
				// The panel may grow to half the view's width but is never narrower than 700; at
				// an ActualWidth of 1000 the limit is 700, and at 1800 it is 900.
				this.main.MaxWidth = Math.Max(700, ActualWidth / 2);
			}
		}



		private void OrderEnvelopesView_Loaded(object sender, RoutedEventArgs e)
		{
			InErrorText = LocManager.GetString("S_PrinterQueuePrinter_OrderInError");
			InQueueText = LocManager.GetString("S_Views_IxvonoPrinterQueueDocumentsToPrint_InQueue");

			// The first refresh runs in both modes; only the non-startup mode then keeps polling.
			UpdateData();

			if (!isOnApplicationStaturp)
			{
				refresh.Interval = TimeSpan.FromSeconds(2);
				refresh.Start();
			}
		}



		private void OrderEnvelopesView_Unloaded(object sender, RoutedEventArgs e)
		{
			refresh.Stop();
		}



		/// <summary>
		/// Rebuilds the whole row list each time and replaces ItemsSource, so rows are new Key
		/// objects after every call.
		/// </summary>
		private void UpdateData()
		{
			{
				string selectedId = null;
				// The selection is remembered by OrderId, because the old row object will no
				// longer be in the new list.
				if ( this.g.SelectedItem != null && (this.g.SelectedItem is Key) )
				{
					selectedId = (this.g.SelectedItem as Key).OrderId;
				}
				bool existsErrorInAnyOrder = false;
				var tableItems = new List<Key>();
				// Deleted orders are left out, so the lookups below can only find orders that are
				// not deleted.
				var allOrders = DiLandApp.Core.GetOrders().Object.Where(x => x.IsDeleted == false);
				var jobs = DiLandApp.Core.JobsManager.GetJobs();


				var ordersIdToPrint = new List<string>(jobs.Select(x => x.OrderId));
				// Directories waiting for preparation are mapped to order ids through
				// DirectoryName, and a directory with no matching order is ignored.
				var dirs = DiLandApp.Core.ProcessingOrderManager.GetOrdersToPropare();
				foreach (var directoryName in dirs)
				{
					var orderInfo = allOrders.FirstOrDefault(x => x.DirectoryName == directoryName);
					if (orderInfo != null)
					{
						ordersIdToPrint.Add(orderInfo.OrderId);
					}
				}
				// An order that has print jobs and is also waiting for preparation would otherwise
				// appear twice.
				ordersIdToPrint = ordersIdToPrint.Distinct().ToList();				
				foreach (var orderId in ordersIdToPrint)
				{
					var item = allOrders.FirstOrDefault(x => x.OrderId == orderId);
					// A job whose order is deleted or unknown gets no row.
					if ( item == null )
					{
						continue;
					}
					var orderDir = DiLandRepository.Current.OrdersDirectory.GetChildDirectory(item.DirectoryName);
					if (orderDir.Exists)
					{
						var dataFile = orderDir.GetChildFile("Order.xml");
						if (dataFile.Exists)
						{
							// Row data comes from the order's own Order.xml. An order whose
							// directory or file is missing gets no row.
							var so = new StoredObject<Order>(dataFile.FullName);
							var order = so.Object;
							tableItems.Add(new Key()
							{
								OrderId = order.OrderId,
								OrderNumber = order.OrderNumber,
								OrderDirectory = item.DirectoryName,
								DateTime = order.CreatedOn.ToShortDateString()+" "+order.CreatedOn.ToShortTimeString(),
								Name = order.Name,
								Error = order.Error,
								Status = order.HasError ? InErrorText : InQueueText,
							});
							if (order.HasError)
							{
								existsErrorInAnyOrder = true;
							}
						}
					}
				}

				this.g.ItemsSource = tableItems;
				if (selectedId != null)
				{
					// If the selected order is no longer in the list, FirstOrDefault returns null
					// and the selection is cleared.
					this.g.SelectedItem = tableItems.FirstOrDefault(x => x.OrderId == selectedId);
				}
				// Both error buttons are shown only when at least one row has an error.
				this.btShowError.Visibility = this.btDeleteOrdersInError.Visibility = (existsErrorInAnyOrder ? Visibility.Visible : Visibility.Collapsed);

				if (isOnApplicationStaturp)  // start with empty queue ?
				{
					// At startup an empty queue means there is nothing to confirm, so the
					// navigator goes straight to the next view.
					if (tableItems.Count == 0)
					{
						var nav = this.GetNavigator();
						if (nav != null)
						{
							nav.ActivateNextView();
						}
					}
				}
			}
		}



		private void ShowError(Object sender, RoutedEventArgs e)
		{
			var row = this.g.SelectedItem as Key;
			if (row != null && row.HasError)
			{
				var er = row.HasError ? row.Error.ToString() : "queue";
				MessageBox.Show(er);
			}
		}



		private void DeleteOrder(Object sender, RoutedEventArgs e)
		{
			var row = this.g.SelectedItem as Key;
			if (row != null && DialogUtils.ShowQuestion(this, LocManager.GetString("S_Views_IxvonoPrinterQueueDocumentsToPrint_DeleteSelectedDocumentsConfirmation")))
			{
				try
				{
					RemoveOrderFromQueue(row);
					UpdateData();
				}
				catch (Exception ex)
				{
					// Any exception from removing or refreshing is shown in a message box through
					// the dispatcher.
					Application.Current.Dispatcher.InvokeAsync(() =>
					{
						MessageBox.Show(ex.ToString());
					});
				}
			}
		}



		private void DeleteOrders(Object sender, RoutedEventArgs e)
		{
			if (DialogUtils.ShowQuestion(this, LocManager.GetString("S_Views_IxvonoPrinterQueueDocumentsToPrint_DeleteAllDocumentsConfirmation")))
			{
				try
				{
					// This clears the preparation queue and the job list as a whole, not order by
					// order.
					DiLandApp.Core.ProcessingOrderManager.RemoveAll();
					DiLandApp.Core.JobsManager.RemoveAll();
					UpdateData();
				}
				catch (Exception ex)
				{
					Application.Current.Dispatcher.InvokeAsync(() =>
					{
						MessageBox.Show(ex.ToString());
					});
				}
			}
		}



		private void DeleteOrdersInError(Object sender, RoutedEventArgs e)
		{
			if (this.g.ItemsSource == null)
			{
				return;
			}
			// The rows from the last refresh are used, so only orders that were in error at that
			// refresh are removed.
			var tableItems = this.g.ItemsSource as List<Key>;
			if (tableItems == null)
			{
				return;
			}

			if (DialogUtils.ShowQuestion(this, LocManager.GetString("S_Views_OrderEnvelopes_DeleteAllOrderEnvelopesInError")))
			{
				try
				{
					// Rows are removed one at a time. An exception stops the loop, and removals
					// already made stay in effect.
					foreach (var row in tableItems.Where(x => x.HasError))
					{
						RemoveOrderFromQueue(row);
					}
					UpdateData();
				}
				catch (Exception ex)
				{
					Application.Current.Dispatcher.InvokeAsync(() =>
					{
						MessageBox.Show(ex.ToString());
					});
				}
			}
		}



		private void RemoveOrderFromQueue(Key row)
		{
			// Removes the order's preparation directory, then passes all of its job ids to
			// RegisterPrintedJobs. That call is skipped when the order has no jobs.
			DiLandApp.Core.ProcessingOrderManager.RemoveOrder(row.OrderDirectory);
			var ids = DiLandApp.Core.JobsManager.GetJobs().Where(x => x.OrderId == row.OrderId).Select(x => x.Id).ToList();
			if (ids.Count > 0)
			{
				DiLandApp.Core.JobsManager.RegisterPrintedJobs(ids);
			}
		}
		#endregion



		#region helper classes
		/// <summary>
		/// One grid row. It is filled only from Order.xml and the order's directory name.
		/// </summary>
		public class Key
		{
			public string OrderId { get; set; }
			public int OrderNumber { get; set; }
			public string OrderDirectory { get; set; }
			public string DateTime { get; set; }
			public string FormatsInfo { get; set; }
			public string Name { get; set; }
			public string Status { get; set; }
			public string Error { get; set; }
			/// <summary>
			/// Any non-null Error counts as an error, so an empty string also marks the row as in
			/// error.
			/// </summary>
			public bool HasError { get { return Error != null; } }
		}
		#endregion
	}
}
