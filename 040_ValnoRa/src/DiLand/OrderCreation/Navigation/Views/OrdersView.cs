/*
 * Runs the orders screen of a WPF desktop app. It shows orders either as a tree grouped by day or
 * as a flat list or grid of order lines, and it runs the toolbar commands on whatever is selected.
 * Commands that act on a selection find their targets through GetSelectedItems, and many of them
 * pass the demo checks and call UnprotectSelectedItems before they touch data. A change of
 * selection calls UpdateCurrentImages, which shows either rendered page previews or the line's
 * images and records lastOpenedLine. After data changes are committed, UpdateData rebuilds
 * whichever of the tree, list or grid the template provides, and a reprocessed order's
 * GlobalUniqueId is kept so that the next tree rebuild selects it.
 */
using System;using System.Collections.Generic;using System.Collections.ObjectModel;using System.Linq;using System.Threading;using System.Windows;using System.Windows.Controls;using System.Windows.Media;using DevExpress.Data.Filtering;using DevExpress.Xpo;using ValnoRa.Base;using ValnoRa.Base.Commanding;using ValnoRa.Base.Imaging;using ValnoRa.Base.IO;using ValnoRa.Base.Jobs;using static ValnoRa.Base.Lang;using ValnoRa.Base.Logging;using ValnoRa.Base.Utils;using ValnoRa.Base.WindowsApp.Navigation;using ValnoRa.ZenmeNix.Flexy;using ValnoRa.DiLand.Library.Domain;using ValnoRa.DiLand.Library.Jobs;using ValnoRa.DiLand.Library.Jobs.ImportOrdersJobActivities;using ValnoRa.DiLand.OrderCreation.Controls;using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;using ValnoRa.DiLand.OrderCreation.ProcessView;using ValnoRa.DiLand.WindowsApp;using ValnoRa.DiLand.WindowsApp.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public class OrdersView : DataOrderViewBase
	{
		
		#region Static members

		/// <summary>
		/// Points DefaultStyleKey at this type, so WPF looks up the implicit style keyed by
		/// OrdersView; that style supplies the template whose PART_ names OnApplyTemplate reads.
		/// </summary>
		static OrdersView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(OrdersView), new FrameworkPropertyMetadata(typeof(OrdersView)));
		}

		#endregion

		#region Instance fields

		private DataGrid dataGrid;

		/// <summary>
		/// Set to a reprocessed order's GlobalUniqueId by ProcessWithOrderLines. UpdateTreeView
		/// selects and expands the matching order node once and then resets this field to
		/// Guid.Empty, so the jump happens only on the next rebuild.
		/// </summary>
		private Guid uniqueIdOrderToExpand = Guid.Empty;

		/// <summary>
		/// Holds the text typed in the FilterOrders dialog. UpdateListView keeps only orders that
		/// accept it, and a null or empty value disables the filter. UpdateTreeView never reads it,
		/// so the tree always shows every order.
		/// </summary>
		private string fullTextSearch;

		private FrameworkElement imagesContainer;
		private ListBox imagesListBox;

		/// <summary>
		/// The line whose images or pages are currently shown. UpdateCurrentImages skips all work
		/// when the first selected line equals it, and sets it back to null whenever the preview is
		/// hidden.
		/// </summary>
		private OrderLine lastOpenedLine;

		private ListView listView;

		private FrameworkElement pagesContainer;
		private ListBox pagesListBox;

		private TreeView treeView;

		#endregion

		#region Constructors

		public OrdersView()
		{
			// One collection lives for the whole life of the view. UpdateCurrentImages clears and
			// refills it and binds it to imagesListBox, and its private setter keeps outside code
			// from replacing it.
			CurrentImages = new ObservableCollection<OrderLineImage>();

			// Applicazione del visuale forzato per alcuni client
			if (DiLandApp.Core.SystemSettings.IsPhotoBookPlusD)
			{
				// The PhotoBookPlusD check runs first, so its style wins when both settings are
				// true. FindResource throws if the key is not found in the resources.
				Style = FindResource("PhotoBookPlusDOrdersView") as Style;
			}
			else if (DiLandApp.Core.SystemSettings.IsVeryHomeClient)
			{
				Style = FindResource("HomeOrdersView") as Style;
			}
		}

		#endregion

		#region Instance members

		public ObservableCollection<OrderLineImage> CurrentImages { get; private set; }

		/// <summary>
		/// Home clients never see the import button, even when IsPrintToolOrBramerenLab is also
		/// set. For all other clients the button shows only when IsPrintToolOrBramerenLab is true.
		/// </summary>
		public Visibility ImportOrdersVisibility
		{
			get
			{
				if (DiLandApp.Core.SystemSettings
				             .IsHomeClient)
				{
					return Visibility.Collapsed;
				}

				if (DiLandApp.Core.SystemSettings
				             .IsPrintToolOrBramerenLab)
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		public Visibility ShowSelvaLorDetailsVisibility
		{
			get
			{
				if (!DomainHelper.IsSelvaLorEnabled())
				{
					return Visibility.Collapsed;
				}

				return Visibility.Visible;
			}
		}

		/// <summary>
		/// Unprotects the selection first, then opens the first selected order by its Oid in a new
		/// view task. With nothing selected, only the unprotect job runs.
		/// </summary>
		public void Edit()
		{
			UnprotectSelectedItems();

			var selectedItems = GetSelectedItems<Order>();
			var selectedOrder = selectedItems.FirstOrDefault();

			if (selectedOrder != null)
			{
				ViewNavigator.StartTask(new OpenOrderViewTask(selectedOrder.Oid), false, true);
			}
		}

		/// <summary>
		/// The tree, list and grid parts may each be absent. A missing one leaves its field null,
		/// and UpdateData and GetSelectedItems skip null fields. All three selection handlers lead
		/// to UpdateCurrentImages.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			treeView = (TreeView)GetTemplateChild("PART_TreeView");

			if (treeView != null)
			{
				treeView.SelectedItemChanged += WhenTreeViewSelectedItemChanged;
			}

			listView = (ListView)GetTemplateChild("PART_ListView");

			if (listView != null)
			{
				listView.SelectionChanged += WhenListViewSelectionChanged;
			}

			dataGrid = (DataGrid)GetTemplateChild("PART_DataGrid");

			if (dataGrid != null)
			{
				dataGrid.SelectionChanged += WhenDataGridSelectionChanged;
			}

			imagesContainer = (FrameworkElement)GetTemplateChild("PART_ImagesContainer");
			imagesListBox = (ListBox)GetTemplateChild("PART_ImagesListBox");

			pagesContainer = (FrameworkElement)GetTemplateChild("PART_PagesContainer");
			pagesListBox = (ListBox)GetTemplateChild("PART_PagesListBox");

			// Buttons are matched by their CommandParameter string, which is the same name used in
			// RegisterCommands. Only "ResendReceiptByEmail" has a visibility rule here.
			if (GetTemplateChild("PART_Buttons") is ItemsControl buttons)
			{
				foreach (var button in buttons.Items.OfType<Button>())
				{
					var cmdParam = button.CommandParameter as string;

					switch (cmdParam)
					{
						//Se la copia delle buste via email è disattivata, non verrà visualizzato il bottone per il reinvio della ricevuta o dello scontrino
						case "ResendReceiptByEmail":
							if (!DiLandApp.Core.Settings.SendReceiptByEmail)
							{
								button.Visibility = Visibility.Collapsed;
							}

							break;
					}
				}
			}
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();
			DialogControl.ExpandToMax(this);
		}

		/// <summary>
		/// Maps command names to handlers. Each pair of print commands shares one method: the flag
		/// false prints only the selected page or image, and true prints everything from it to the
		/// end.
		/// </summary>
		protected override void RegisterCommands(CommandRegistry r)
		{
			base.RegisterCommands(r);
			r.Register("Edit", Edit);
			r.Register("Process", Process);
			r.Register("ExportImages", ExportOrderLineImages);
			r.Register("ExportPages", ExportOrderLinePages);
			r.Register("ArchivePassportPhotosOnUsb", ArchivePassportPhotosOnUsb);
			r.Register("ReprintReceipt", ReprintReceipt);
			r.Register("ResendReceiptByEmail", ResendReceiptByEmail);
			r.Register("Delete", Delete);
			r.Register("PrintPage", () => PrintPages(false));
			r.Register("PrintUntilEnd", () => PrintPages(true));
			r.Register("PrintImage", () => PrintImages(false));
			r.Register("PrintImagesUntilEnd", () => PrintImages(true));
			r.Register("ImportOrders", ImportOrders);
			r.Register("ShowSelvaLorDetails", ShowSelvaLorDetails);
			r.Register("FilterOrders", FilterOrders);
			r.Register("DeleteAll", DeleteAll);
		}

		/// <summary>
		/// UpdateListView fills both the list and the grid, so each of them that exists ends up
		/// bound to the same line list.
		/// </summary>
		protected override void UpdateData()
		{
			base.UpdateData();

			if (treeView != null)
			{
				UpdateTreeView();
			}

			if (listView != null)
			{
				UpdateListView();
			}

			if (dataGrid != null)
			{
				UpdateListView();
			}
		}

		/// <summary>
		/// The checks run in this order: the two demo checks, then unprotect, then the
		/// limited-edition refusal, so in that edition the unprotect job has already run when the
		/// message appears. Only the first selected order is archived, and only if one of its lines
		/// is a passport-photo product.
		/// </summary>
		private void ArchivePassportPhotosOnUsb()
		{
			if (CheckForBramerenLabDemo())
			{
				return;
			}

			if (CheckForDemo())
			{
				return;
			}

			UnprotectSelectedItems();

			if (DiLandApp.Core.IsRikordaLimited)
			{
				ViewUtils.ShowMessage(this, "Questa funzione non è disponibile in questa versione.", MessageBoxButton.OK, delegate { return; });
				return;
			}

			var selectedItems = GetSelectedItems<Order>();
			var selectedOrder = selectedItems.FirstOrDefault();

			if (selectedOrder != null)
			{
				// The archived state is read through the first line's order, so that one line
				// stands for the whole order.
				if (CheckForOrderArchived(selectedOrder.Lines.First()))
				{
					return;
				}

				if (!selectedOrder.Lines.Any(x => x.Product.IsPassportPhoto))
				{
					ViewUtils.ShowMessage(this, "S_Texts_NoPassportCalmeLionThisOrder", MessageBoxButton.OK, delegate { return; });
					return;
				}

				// A null result means no directory was chosen, and then no job is started.
				var customerUsb = DialogUtils.SelectDirectory(null);

				if (customerUsb != null)
				{
					var job = new ArchivePassportPhotosOnUsbJob(selectedOrder.Oid, customerUsb, string.Empty);

					ExecuteJobWindow.ExecuteJob(this, job);
				}
			}
		}

		/// <summary>
		/// Returns true after telling the user that the licence is in demo mode. Callers stop when
		/// it returns true.
		/// </summary>
		private bool CheckForDemo()
		{
			if (DiLandApp.Core
			             .LicensedFeatures
			             .Demo)
			{
				ViewUtils.ShowMessage(this, "S_Texts_NotAvailableInDemoMode", MessageBoxButton.OK, delegate { return; });
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true and warns when any given line has an output channel whose IsAvailable is
		/// false. Null lines and lines without a channel count as fine, and a null or empty array
		/// passes. Example: one line with no channel plus one line with an available channel gives
		/// false.
		/// </summary>
		private bool CheckForIssues(params OrderLine[] lines)
		{
			if ((lines != null) && (lines.Length > 0))
			{
				if (!lines.All(x =>
				              {
					              if (x == null)
					              {
						              return true;
					              }

					              var channel = x.OutputProfileChannel;
					              return (channel == null) || channel.IsAvailable();
				              }))
				{
					ViewUtils.ShowMessage(this, "S_Views_Orders_ChannelsNotAvailable", MessageBoxButton.OK, delegate { return; });
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Null counts as not archived, so callers can pass FirstOrDefault of an empty selection. A
		/// result of true means the caller must stop.
		/// </summary>
		private bool CheckForOrderArchived(OrderLine orderLine)
		{
			if (orderLine == null)
			{
				return false;
			}

			if (orderLine.Order.IsArchived)
			{
				ViewUtils.ShowMessage(this, "S_Texts_OrderIsArchived", MessageBoxButton.OK, delegate { return; });
				return true;
			}

			return false;
		}

		/// <summary>
		/// Selected lines take precedence, and whole orders are deleted only when no line is
		/// selected. In the tree, an order node makes GetSelectedItems&lt;OrderLine&gt; return all
		/// of its lines, so those lines are deleted rather than the order itself.
		/// </summary>
		private void Delete()
		{
			var items = (ICollection<DomainObject>)null;

			var selectedOrderLines = GetSelectedItems<OrderLine>();
			if (selectedOrderLines.Count > 0)
			{
				items = selectedOrderLines.Cast<DomainObject>().ToList();
			}
			else
			{
				var selectedOrders = GetSelectedItems<Order>();
				items = selectedOrders.Cast<DomainObject>().ToList();
			}

			if ((items != null) && (items.Count > 0))
			{
				// Deletion and the commit happen only after confirmation. In tree mode, the
				// selected node is removed from its parent in place instead of rebuilding the
				// tree, so the other nodes keep their expansion state.
				ViewUtils.ShowConfirmation(this, "S_Views_Orders_DeleteConfirmation", delegate {
					foreach (var domainObject in items)
					{
						domainObject.Delete();
					}

					UnitOfWork.CommitChanges();

					if (treeView != null)
					{
						if (treeView.SelectedItem is TreeViewItem node)
						{
							((ItemsControl)node.Parent).Items
							                           .Remove(node);
						}
					}
					else
					{
						UpdateData();
					}
				});
			}
		}

		private void DeleteAll()
		{
			// Only the orders GetOrders returns are affected, so orders marked FromSolnovex are
			// never deleted here.
			var allOrders = GetOrders();
			// The list is read before the confirmation, so the orders deleted are the ones that
			// existed when the command started.
			if (allOrders.Count == 0)
			{
				return;
			}

			ViewUtils.ShowConfirmation(this,
			                           "S_Views_Orders_DeleteAllOrdersConfirmation",
			                           delegate {
				                           // Dispatcher.Invoke runs the deletions on the UI
				                           // thread, which also uses the view's UnitOfWork that
				                           // loaded these orders. Each order's directory is
				                           // removed before the order object is deleted.
				                           ExecuteJobWindow.ExecuteJob(this,
				                                                       new RelayJob(delegate {
					                                                       Dispatcher.Invoke(() => {
						                                                                         foreach (var order in allOrders)
						                                                                         {
							                                                                         order.Directory.SafeDelete();
							                                                                         order.Delete();
						                                                                         }
						                                                                        });
				                                                       }));

				                           // The commit and the refresh run after ExecuteJob
				                           // returns, still inside the confirmation callback.
				                           UnitOfWork.CommitChanges();
				                           UpdateData();
			                           });
		}

		/// <summary>
		/// Exports the images of the selected lines to a chosen folder. Only the first selected
		/// line is checked for archiving, and nothing happens when no line is selected or no folder
		/// is chosen.
		/// </summary>
		private void ExportOrderLineImages()
		{
			if (CheckForBramerenLabDemo())
			{
				return;
			}

			if (CheckForDemo())
			{
				return;
			}

			UnprotectSelectedItems();

			var selectedOrderLines = GetSelectedItems<OrderLine>();
			if (selectedOrderLines.Count > 0)
			{
				if (CheckForOrderArchived(selectedOrderLines.First()))
				{
					return;
				}

				var outputDir = DialogUtils.SelectDirectory(null);
				if (outputDir != null)
				{
					var job = new ExportOrderLineImagesJob(outputDir, selectedOrderLines);

					ExecuteJobWindow.ExecuteJob(this, job);
				}
			}
		}

		/// <summary>
		/// Follows the same flow as the image export, but refuses after the unprotect step in the
		/// limited edition.
		/// </summary>
		private void ExportOrderLinePages()
		{
			if (CheckForBramerenLabDemo())
			{
				return;
			}

			if (CheckForDemo())
			{
				return;
			}

			UnprotectSelectedItems();

			if (DiLandApp.Core.IsRikordaLimited)
			{
				ViewUtils.ShowMessage(this, "Questa funzione non è disponibile in questa versione.", MessageBoxButton.OK, delegate { return; });
				return;
			}

			var selectedOrderLines = GetSelectedItems<OrderLine>();

			if (selectedOrderLines.Count > 0)
			{
				if (CheckForOrderArchived(selectedOrderLines.First()))
				{
					return;
				}

				var outputDir = DialogUtils.SelectDirectory(null);
				if (outputDir != null)
				{
					var job = new ExportOrderLinePagesJob(outputDir, selectedOrderLines);

					ExecuteJobWindow.ExecuteJob(this, job);
				}
			}
		}

		/// <summary>
		/// The dialog opens with the current filter text. The new text is stored and the views
		/// rebuilt only when the dialog is confirmed.
		/// </summary>
		private void FilterOrders()
		{
			var control = new InputControl(fullTextSearch);

			ViewUtils.OpenDialog(this,
			                     "S_Texts_Search", control,
			                     delegate {
				                     fullTextSearch = control.TypedText;
				                     UpdateData();
			                     },
			                     null);
		}

		/// <summary>
		/// Walks the tree depth-first in pre-order: each node is added before its descendants, so a
		/// date node yields the date, then each order followed by its lines.
		/// </summary>
		private void GetChildrenNodes(TreeViewItem node, ICollection<TreeViewItem> result)
		{
			result.Add(node);

			foreach (TreeViewItem childNode in node.Items)
			{
				GetChildrenNodes(childNode, result);
			}
		}

		private List<Order> GetOrders()
		{
			// Newest orders come first. Orders marked FromSolnovex are left out of both the list
			// and DeleteAll.
			var allOrders = DomainHelper.GetOrders(UnitOfWork)
			                            .Where(x => !x.FromSolnovex)
			                            .OrderByDescending(x => x.Date)
			                            .ToList();

			return allOrders;
		}

		/// <summary>
		/// Gathers selected items from whichever controls exist. In the list and the grid, every
		/// selected item is treated as an OrderLine: asking for OrderLine gives those lines, while
		/// asking for any other type returns at once the distinct orders of those lines and skips
		/// the controls checked later. In the tree, the start node and all of its descendants are
		/// walked, and each node whose DataContext is a T is kept, so a date node with T = Order
		/// yields every order of that day.
		/// </summary>
		private ICollection<T> GetSelectedItems<T>(TreeViewItem parentNode = null) where T : class
		{
			var result = new List<T>();

			if ((listView != null) && (listView.SelectedItems != null))
			{
				var lines = listView.SelectedItems.Cast<OrderLine>()
				                    .ToList();

				// Callers in this class ask only for OrderLine or Order.
				if (typeof(T) == typeof(OrderLine))
				{
					result.AddRange(lines.Cast<T>());
				}
				else { return lines.Select(x => x.Order).Distinct().Cast<T>().ToList(); }
			}

			if ((dataGrid != null) && (dataGrid.SelectedItems != null))
			{
				var lines = dataGrid.SelectedItems.Cast<OrderLine>()
				                    .ToList();

				if (typeof(T) == typeof(OrderLine))
				{
					result.AddRange(lines.Cast<T>());
				}
				else { return lines.Select(x => x.Order).Distinct().Cast<T>().ToList(); }
			}

			if (treeView != null)
			{
				// An explicit parentNode replaces the tree's current selection as the starting
				// point.
				parentNode = parentNode == null
					             ? treeView.SelectedItem as TreeViewItem
					             : parentNode;
				if (parentNode != null)
				{
					var nodes = new List<TreeViewItem>();
					GetChildrenNodes(parentNode, nodes);

					foreach (var node in nodes)
					{
						var item = node.DataContext as T;
						if (item != null)
						{
							result.Add(item);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Imports orders from one chosen directory. Manifest integrity is not checked, and the
		/// only activity is the PhotoBookPlusD one. The list is refreshed whether or not the job
		/// succeeded, and the count message appears only on success with an ImportOrdersJobResult.
		/// </summary>
		private void ImportOrders()
		{
			if (CheckForBramerenLabDemo())
			{
				return;
			}

			if (CheckForDemo())
			{
				return;
			}

			var selectedDir = DialogUtils.SelectDirectory("ImportOrdersDirectory");
			if (selectedDir != null)
			{
				const bool VERIFY_MANIFESTS_INTEGRITY = false;

				IEnumerable<ImportOrdersJobActivity> importOrdersJobActivities = new List<ImportOrdersJobActivity> { new PhotoBookPlusDOrdersImportOrdersJobActivity() };

				// The directory is passed as a one-element array with
				// ImportOrdersJobNextOperation.Ignore, and the callback () => false always returns
				// false.
				var job = new ImportOrdersJob(new[] { new DirectoryInfoEx(selectedDir.FullName, false) }, VERIFY_MANIFESTS_INTEGRITY, ImportOrdersJobNextOperation.Ignore, () => false, importOrdersJobActivities);
				var jobExecution = ExecuteJobWindow.ExecuteJobEx(this, job, true);

				if (jobExecution.Succedeed)
				{
					if (jobExecution.Result is ImportOrdersJobResult result)
					{
						ViewUtils.ShowMessage(this, LocManager.GetString("S_Views_Orders_ImportOrders_Result", result.ImportedOrders.Count), MessageBoxButton.OK, delegate { return; });
					}
				}

				UpdateData();
			}
		}

		/// <summary>
		/// Reprints images of a single selected line as a new pending order. It stops when more
		/// than one line or no line is selected, or when the line's channel is unavailable. With a
		/// duplex channel, an odd index moves back to the even image that starts its sheet and two
		/// images are taken: selecting index 3 gives images 2 and 3.
		/// </summary>
		private void PrintImages(bool untilEnd)
		{
			if (CheckForBramerenLabDemo())
			{
				return;
			}

			if (CheckForDemo())
			{
				return;
			}

			UnprotectSelectedItems();

			// The index comes from imagesListBox and marks the first image of the range.
			var index = imagesListBox.SelectedIndex;
			var noOfPagesToPrint = 1;

			var selectedOrderLines = GetSelectedItems<OrderLine>();
			if (selectedOrderLines.Count > 1)
			{
				return;
			}

			var singleLine = selectedOrderLines.FirstOrDefault();
			if (singleLine == null)
			{
				return;
			}

			if (CheckForIssues(singleLine))
			{
				return;
			}

			if ((singleLine.OutputProfileChannel != null) && singleLine.OutputProfileChannel.IsDuplex)
			{
				if (index % 2 == 1)
				{
					index--;
				}

				noOfPagesToPrint = 2;
			}

			// All database work runs in a job with its own UnitOfWork, separate from the view's.
			// The new order copies the source order's customer fields, media input and event data,
			// and gets new daily and global numbers.
			var job = new RelayJob(delegate {
				using (var uow = new UnitOfWork())
				{
					var newOrder = new Order(uow) {
						DailyNumber = DomainHelper.GenerateNewDailyOrderNumber(),
						PriceList = Settings.GetSettings(uow)
						                    .DefaultPriceList,
						Status = OrderStatus.Pending,
						EndUserName = singleLine.Order.EndUserName,
						EndUserPhone = singleLine.Order.EndUserPhone,
						EndUserEmail = singleLine.Order.EndUserEmail,
						MediaInput = singleLine.Order.MediaInput,
						Date = DateTime.Now,
						Number = DomainHelper.GenerateNewOrderNumber(),
						EventNumberingManualFolder = singleLine.Order.EventNumberingManualFolder,
						EventId = singleLine.Order.EventId
					};

					// The line is loaded again in this unit of work before cloning, so the clone
					// and the new order share one session. Clone(true) followed by
					// PrepareToReprocess gives a copy that is ready to be processed.
					var dataLine = uow.GetObjectByKey<OrderLine>(singleLine.Oid);
					var copiedLine = (OrderLine)dataLine.Clone(true);
					copiedLine.PrepareToReprocess();
					newOrder.Lines.Add(copiedLine);

					var imageIndex = 0;
					if (untilEnd)
					{
						// With untilEnd, the count becomes the rest of the list: 10 images at
						// index 4 give 6, so images 4 to 9 are kept.
						noOfPagesToPrint = copiedLine.GetImages().Count - index;
					}

					// For images inside the range, the original file is copied into the new
					// order's image directory, using the same index on the source line. Images
					// outside the range are removed from the copy, and DeleteObjectOnRemove makes
					// the removal delete them instead of only detaching them.
					foreach (var image in copiedLine.GetImages())
					{
						if ((imageIndex >= index) && (imageIndex < index + noOfPagesToPrint))
						{
							var sourceFile = dataLine.GetImages().ToList()[imageIndex].GetOriginalImageFile();
							sourceFile.CopyThroughtTo(newOrder.FullImagesDirectory.GetChildFile(sourceFile.Name)
								.FullName);
						}
						else
						{
							copiedLine.Images.DeleteObjectOnRemove = true;
							copiedLine.Images.Remove(image);
						}

						imageIndex++;
					}

					// The cloned pages are deleted and the new order committed. Processing then
					// runs on the reloaded order in a second unit of work, which is committed
					// separately.
					uow.Delete(copiedLine.Pages);
					uow.CommitChanges();

					using (var processUow = new UnitOfWork())
					{
						var orderToProcess = processUow.GetObjectByKey<Order>(newOrder.Oid);
						orderToProcess.Process();
						processUow.CommitChanges();
					}
				}

				// The processor is woken only after both units of work have been committed and
				// disposed.
				DiLandApp.Core
				         .Server
				         .WakeUpOrderProcessor();
			});

			// After a successful job, the "sent to printer" message appears only on IsAlviVik
			// systems.
			var execution = ExecuteJobWindow.ExecuteJobEx(this, job, true);
			if (execution
				   .Succedeed)
			{
				if (DiLandApp.Core
				             .SystemSettings
				             .IsAlviVik)
				{
					ViewUtils.ShowMessage(this, "S_Messages_OrderSentToThePrinter");
				}
			}
		}

		/// <summary>
		/// Uses the same selection rules and duplex snapping as PrintImages, but works on the
		/// calling thread instead of in a job, and the range is over Flexy composition pages taken
		/// from pagesListBox. Example with 5 pages and a duplex channel: index 3 moves to 2 and
		/// keeps pages 2 and 3; with untilEnd it keeps pages 2, 3 and 4.
		/// </summary>
		private void PrintPages(bool untilEnd)
		{
			if (CheckForBramerenLabDemo())
			{
				return;
			}

			if (CheckForDemo())
			{
				return;
			}

			var index = pagesListBox.SelectedIndex;
			var noOfPagesToPrint = 1;

			var selectedOrderLines = GetSelectedItems<OrderLine>();
			if (selectedOrderLines.Count > 1)
			{
				return;
			}

			var singleLine = selectedOrderLines.FirstOrDefault();
			if (singleLine == null)
			{
				return;
			}

			if (CheckForIssues(singleLine))
			{
				return;
			}

			if ((singleLine.OutputProfileChannel != null) && singleLine.OutputProfileChannel.IsDuplex)
			{
				if (index % 2 == 1)
				{
					index--;
				}

				noOfPagesToPrint = 2;
			}

			// Creating a new order with the page to reprint
			using (var uow = new UnitOfWork())
			{
				var newOrder = new Order(uow) {
					DailyNumber = DomainHelper.GenerateNewDailyOrderNumber(),
					PriceList = Settings.GetSettings(uow)
					                    .DefaultPriceList,
					Status = OrderStatus.Pending,
					EndUserName = singleLine.Order.EndUserName,
					EndUserPhone = singleLine.Order.EndUserPhone,
					EndUserEmail = singleLine.Order.EndUserEmail,
					MediaInput = singleLine.Order.MediaInput,
					Date = DateTime.Now,
					Number = DomainHelper.GenerateNewOrderNumber()
				};

				var lineFromDataSource = uow.GetObjectByKey<OrderLine>(singleLine.Oid);
				// The whole image directory of the source order is copied first, then each image's
				// original file is copied by name into the new order's image directory.
				lineFromDataSource.Order.FullImagesDirectory
				                  .CopyTo(newOrder.FullImagesDirectory.FullName);
				foreach (var singleImage in lineFromDataSource.Images)
				{
					var sourceFile = singleImage.GetOriginalImageFile();
					sourceFile.CopyThroughtTo(newOrder.FullImagesDirectory.GetChildFile(sourceFile.Name)
					                                  .FullName);
				}

				var copiedLine = (OrderLine)lineFromDataSource.Clone(true);
				copiedLine.PrepareToReprocess();
				newOrder.Lines.Add(copiedLine);

				var lineToPrint = copiedLine;
				var composition = lineToPrint.GetFlexyComposition();
				if (untilEnd)
				{
					noOfPagesToPrint = composition.Pages.Count - index;
				}

				// The chosen pages are collected, the composition is emptied, and it is rebuilt
				// from new FlexyPage objects made from each kept page's node. The count check
				// drops any index past the last page.
				var pagesToBePrinted = new List<FlexyPage>();
				for (var i = index; i < index + noOfPagesToPrint; i++)
				{
					if (composition.Pages.Count > i)
					{
						var page = composition.Pages[i];
						pagesToBePrinted.Add(page);
					}
				}

				composition.Pages.Clear();

				foreach (var page in pagesToBePrinted)
				{
					var newPage = new FlexyPage(composition, page.GetNode());
					composition.Pages.Add(newPage);
				}

				// The trimmed composition is written back as XML and the line's pages are
				// regenerated from it before the first commit. Process runs only after that commit
				// and is then committed again.
				lineToPrint.FlexyCompositionXml = composition.GetNode()
				                                             .ToString();
				lineToPrint.CreatePagesFromFlexyComposition();

				uow.CommitChanges();

				newOrder.Process();
				uow.CommitChanges();
			}

			DiLandApp.Core
			         .Server
			         .WakeUpOrderProcessor();

			if (DiLandApp.Core
			             .SystemSettings
			             .IsAlviVik)
			{
				ViewUtils.ShowMessage(this, "S_Messages_OrderSentToThePrinter");
			}
		}

		/// <summary>
		/// Reprocesses the selection. The checks run in this order: demo gates, unprotect, then the
		/// archived check on the first selected line. When all selected lines belong to one order
		/// that has more than one print line, and the selection count differs from the print-line
		/// count, the user first picks lines in a chooser that is preselected with the selection.
		/// </summary>
		private void Process()
		{
			Logger.Info("Process");

			if (CheckForBramerenLabDemo())
			{
				return;
			}

			if (CheckForDemo())
			{
				return;
			}

			UnprotectSelectedItems();

			var selectedLines = GetSelectedItems<OrderLine>()
				.ToList();
			if (CheckForOrderArchived(selectedLines.FirstOrDefault()))
			{
				return;
			}

			var orders = selectedLines.Select(x => x.Order)
			                          .Distinct()
			                          .ToList();
			if (orders.Count == 1)
			{
				var singleOrder = orders.Single();

				// Non chiedere per scegliere le buste se non ha senso
				if ((singleOrder.PrintLines.Count() > 1) && (singleOrder.PrintLines.Count() != selectedLines.Count))
				{
					// For example, selecting 1 of 3 print lines opens the chooser, while selecting
					// all 3 goes straight on. An empty choice in the chooser does nothing.
					var control = new ChooserProcessView(singleOrder.PrintLines, "ProductFullName", null, true, selectedLines);
					ViewUtils.OpenDialog(this, string.Empty, "S_Views_Orders_MultiOrderLine", control, delegate {
						if (control.SelectedItems.Count > 0)
						{
							ProcessWithOrderLines(control.SelectedItems.OfType<OrderLine>()
							                             .ToList());
						}
					});
					return;
				}
			}

			ProcessWithOrderLines(selectedLines);
		}

		/// <summary>
		/// Refuses lines that come from more than one order. If every line is still among its
		/// order's unprocessed lines, the whole order is processed and committed at once without
		/// asking. Otherwise each line that has an envelope is logged, and the user confirms before
		/// ProcessOrderLinesJob runs.
		/// </summary>
		private void ProcessWithOrderLines(ICollection<OrderLine> lines)
		{
			UnprotectSelectedItems();

			var orders = lines.Select(x => x.Order)
			                  .Distinct()
			                  .ToList();
			if (orders.Count > 1)
			{
				ViewUtils.ShowMessage(this, "S_Views_Orders_CannotWorkOnMoreThanOneOrder", MessageBoxButton.OK, delegate { return; });
				return;
			}

			if (lines.Count > 0)
			{
				if (CheckForIssues(lines.ToArray()))
				{
					return;
				}

				var singleOrder = lines.First()
				                       .Order;
				if (lines.All(x => singleOrder.Lines.Where(y => !y.IsProcessed)
				                              .Contains(x)))
				{
					singleOrder.Process();
					UnitOfWork.CommitChanges();
					UpdateData();
				}
				else
				{
					foreach (var x in lines)
					{
						if (x.OrderEnvelope != null)
						{
							Logger.Info("Riga da riprocessare", LogParams.Add("OrderEnvelope.Number", x.OrderEnvelope.Number)
							                                              .And("Order.EndUserName", x.Order.EndUserName));
						}
					}

					// The keys are checked with rising precedence: a channel that supports order
					// transfer overrides a processed line, which overrides the default text.
					var format = "S_Views_Orders_UnprocessedOrderProcessConfirmation";
					if (lines.Any(x => x.IsProcessed))
					{
						format = "S_Views_Orders_ProcessConfirmation";
					}

					if (lines.Any(x => (x.OutputProfileChannel != null) && x.OutputProfileChannel.OutputProfile.SupportsOrderTransfer))
					{
						format = "S_Views_Orders_ProcessTransferOrdersConfirmation";
					}

					var envelopeNums = string.Empty;

					// For each order the job created, the order is loaded by GlobalUniqueId in a
					// new Session, its summary receipt is printed, and its id is stored so that
					// the refreshed tree selects it. envelopeNums is overwritten for each order,
					// so with several created orders only the last order's envelope numbers are
					// logged and shown.
					ViewUtils.ShowConfirmation(this, format, delegate {
						var result = ExecuteJobWindow.ExecuteJob<ProcessOrderLinesJobResult>(this, new ProcessOrderLinesJob(lines));

						if (result.CreatedOrders.Count > 0)
						{
							using (var uow = new Session())
							{
								foreach (var globalUniqueId in result.CreatedOrders)
								{
									var order = uow.FindObject<Order>(new BinaryOperator("GlobalUniqueId", globalUniqueId));
									if (order != null)
									{
										envelopeNums = string.Join(", ", order.Envelopes.Select(x => x.Number));
										DiLandApp.Core.PrintOrderSummaryReceipt(order);

										uniqueIdOrderToExpand = globalUniqueId;

										order.DumpToLog("OrdersView", null);
									}
								}
							}
						}

						DiLandApp.Core.OrderProcessor.WakeUp();
						UpdateData();

						Logger.Info("Buste ricreate", LogParams.Add("EnvelopeNums", envelopeNums));

						// The reprocessed-orders message is skipped on IxvonoQuickLab systems. The
						// IsAlviVik message is shown regardless of that setting.
						var displayReprocessedOrders = true;

						if (DiLandApp.Core.SystemSettings
						             .IsIxvonoQuickLab)
						{
							displayReprocessedOrders = false;
						}

						if (displayReprocessedOrders)
						{
							ViewUtils.ShowMessage(this, LocManager.GetString("S_Views_Orders_OrdersReprocessed", envelopeNums), MessageBoxButton.OK, x => { return; });
						}

						if (DiLandApp.Core.SystemSettings
						             .IsAlviVik)
						{
							ViewUtils.ShowMessage(this, "S_Messages_OrderSentToThePrinter");
						}
					});
				}
			}
		}

		/// <summary>
		/// Works on the orders of the selected lines and refuses more than one. It prints only when
		/// the customer receipt or the shop receipt is enabled in settings; otherwise it tells the
		/// user that receipts are not configured.
		/// </summary>
		private void ReprintReceipt()
		{
			var orders = GetSelectedItems<OrderLine>()
			             .Select(x => x.Order)
			             .Distinct()
			             .ToList();

			if (orders.Count > 1)
			{
				ViewUtils.ShowMessage(this, "S_Views_Orders_CannotWorkOnMoreThanOneOrder", MessageBoxButton.OK, delegate { return; });
				return;
			}

			if (orders.Count > 0)
			{
				if (DiLandApp.Core.Settings.PrintReceipt || DiLandApp.Core.Settings.PrintShopReceipt)
				{
					foreach (var order in orders)
					{
						DiLandApp.Core.PrintOrderSummaryReceipt(order);
					}
				}
				else
				{
					ViewUtils.DisplayMessage(this, "S_Views_Orders_ReceiptIsNotConfigured", null);
				}
			}
		}

		/// <summary>
		/// Needs exactly one order. The dialog opens with the order's stored receipt address, or
		/// empty text, and the order's receipt body is sent only when the typed address has
		/// content.
		/// </summary>
		private void ResendReceiptByEmail()
		{
			var orders = GetSelectedItems<OrderLine>()
			             .Select(x => x.Order)
			             .Distinct()
			             .ToList();

			if (orders.Count > 1)
			{
				ViewUtils.ShowMessage(this, "S_Views_Orders_CannotWorkOnMoreThanOneOrder", MessageBoxButton.OK, delegate { return; });
				return;
			}

			if (orders.Count == 1)
			{
				var order = orders.First();
				var currentSendReceiptByEmailAddress = StringUtils.OrDefault(order.SendReceiptByEmailAddress, "");
				var control = new InputControl(currentSendReceiptByEmailAddress);

				ViewUtils.OpenDialog(this,
				                     "S_Texts_Email",
				                     control,
				                     delegate {
					                     var emailAddress = control.TypedText;
					                     if (StringUtils.HasContent(emailAddress))
					                     {
						                     var body = order.SendReceiptByEmailBody;
						                     DiLandApp.Core
						                              .SendReceiptByEmail(new DiLandAppCoreBase.SendReceiptByEmailArgs { Subject = null, Body = body, To = emailAddress, DisplayName = null });
					                     }
				                     });
			}
		}

		/// <summary>
		/// Shows the GetSelvaLorDetails text of the first selected order, and shows nothing when
		/// that text is empty.
		/// </summary>
		private void ShowSelvaLorDetails()
		{
			var selectedItems = GetSelectedItems<Order>();
			var selectedOrder = selectedItems.FirstOrDefault();

			if (selectedOrder != null)
			{
				var details = selectedOrder.GetSelvaLorDetails();

				if (StringUtils.HasContent(details))
				{
					ViewUtils.ShowMessage(this, details);
				}
			}
		}

		/// <summary>
		/// The selection is read on the calling thread before the job runs. The job then calls
		/// Unprotect on each selected order and on the order of each selected line, so one order
		/// may be unprotected more than once.
		/// </summary>
		private void UnprotectSelectedItems()
		{
			var orders = GetSelectedItems<Order>();
			var lines = GetSelectedItems<OrderLine>();

			var job = new RelayJob(delegate {
				orders.ForEach(x => x.Unprotect());
				lines.ForEach(x => x.Order.Unprotect());
			});

			ExecuteJobWindow.ExecuteJob(this, job);
		}

		/// <summary>
		/// Refreshes the preview for the current selection. Both containers are hidden and the
		/// state cleared when no line or several lines are selected, or when the order is archived.
		/// If the first selected line equals lastOpenedLine, the method returns before any of these
		/// checks.
		/// </summary>
		private void UpdateCurrentImages()
		{
			var selectedItems = GetSelectedItems<OrderLine>();
			var doNotShow = false;

			if (selectedItems.Count > 1)
			{
				doNotShow = true;
			}

			var selectedItem = selectedItems.FirstOrDefault();
			if (selectedItem == lastOpenedLine)
			{
				return;
			}

			if (selectedItem == null)
			{
				doNotShow = true;
			}

			if ((selectedItem != null) && selectedItem.Order.IsArchived)
			{
				doNotShow = true;
			}

			if (doNotShow)
			{
				imagesContainer.Visibility = Visibility.Collapsed;
				pagesContainer.Visibility = Visibility.Collapsed;

				CurrentImages.Clear();

				lastOpenedLine = null;

				return;
			}

			// The unprotect runs only when a line will actually be shown.
			UnprotectSelectedItems();

			lastOpenedLine = selectedItem;

			// Se ci sono le pagine, si visualizzano quelle, altrimenti le immagini.
			if (StringUtils.HasContent(selectedItem.FlexyCompositionXml))
			{
				imagesContainer.Visibility = Visibility.Collapsed;

				var pages = selectedItem.GetFlexyComposition()
				                        .Pages;

				// The job fills SmallIconImage on these same page objects before they become the
				// ItemsSource. The first page is then selected and scrolled into view.
				var job = new FlexyCompositionPreviewPagesGeneratorJob(selectedItem, pages);
				ExecuteJobWindow.ExecuteJob(this, job);

				pagesListBox.ItemsSource = pages;
				pagesContainer.Visibility = Visibility.Visible;

				if (pages.Count > 0)
				{
					pagesListBox.SelectedIndex = 0;
					pagesListBox.ScrollIntoView(pages.First());
				}
			}
			else
			{
				pagesContainer.Visibility = Visibility.Collapsed;
				CurrentImages.Clear();

				if (selectedItems.Select(x => x.Order)
				                 .Distinct()
				                 .Count() == 1)
				{
					foreach (var orderLine in selectedItems)
					{
						CurrentImages.AddRange(orderLine.GetImages());
					}
				}

				// Images that are not yet printed are reloaded before display; printed ones are
				// shown as they are.
				CurrentImages.ForEach(x => {
					if (!x.Printed)
					{
						x.Reload();
					}
				});

				imagesListBox.ItemsSource = CurrentImages; // caricamento lista immagini

				// The images container is made visible only when there is at least one image.
				if (CurrentImages.Count > 0)
				{
					imagesListBox.SelectedIndex = 0;
					imagesContainer.Visibility = Visibility.Visible;
					imagesListBox.ScrollIntoView(CurrentImages.First());
				}
			}
		}

		/// <summary>
		/// Mostra tutte le linee
		/// </summary>
		private void UpdateListView()
		{
			// Flattens the orders, newest first as GetOrders returns them, into their lines.
			// System orders and orders rejected by the search text are skipped, lines are sorted
			// by Position within each order, and only Normal lines are kept.
			var result = new List<OrderLine>();
			var everyOrder = GetOrders();

			foreach (var order in everyOrder)
			{
				if (!order.IsSystem)
				{
					if (!StringUtils.HasContent(fullTextSearch) || order.AcceptFullTextSearch(fullTextSearch))
					{
						foreach (var line in order.Lines.OrderBy(x => x.Position).ToList())
						{
							if (line.SpecialType == OrderLineSpecialType.Normal)
							{
								result.Add(line);
							}
						}
					}
				}
			}

			if (listView != null)
			{
				listView.ItemsSource = result;
			}

			if (dataGrid != null)
			{
				dataGrid.ItemsSource = result;
			}
		}

		/// <summary>
		/// Builds one root node per calendar day, one node per order under it, and one child node
		/// per line. It reads DomainHelper.GetOrders directly, so orders marked FromSolnovex appear
		/// here, and days follow the order in which that query returns them.
		/// </summary>
		private void UpdateTreeView()
		{
			// Trova il nodo selezionato al caricamento per continuare la visualizzazione
			treeView.Items
			        .Clear();
			TreeViewItem selectedNode = null;

			var baseDateNodes = new List<TreeViewItem>();
			var dateNodes = new Dictionary<DateTime, TreeViewItem>();

			foreach (var order in DomainHelper.GetOrders(UnitOfWork))
			{
				//1. Creazione del nodo radice nella data
				var orderDate = order.Date;
				var orderDay = orderDate.Date;

				// Days are keyed by Date with the time removed. baseDateNodes keeps the order in
				// which each day first appears, and that order is used when the days are added to
				// the tree.
				if (!dateNodes.TryGetValue(orderDay, out var dateNode))
				{
					dateNode = new TreeViewItem { Header = orderDay.ToString("d") };

					dateNodes.Add(orderDay, dateNode);
					baseDateNodes.Add(dateNode);
				}

				var payInfo = string.Empty;
				// Payment info appears only when the order has an operator code. It reads
				// "[code-name, status", adds the amounts and ends with the total. For a partially
				// paid order with Price 30 and PartialPaymentAmount 10, it shows 10 paid and 20
				// remaining, in the current culture's currency format.
				if (!string.IsNullOrEmpty(order.OperatorCode))
				{
					payInfo = "[" + order.OperatorCode + "-" + order.OperatorName + ", ";
					switch (order.PaymentStatus)
					{
						case OrderPaymentStatus.NotPaid:
							payInfo += LocManager.GetString("S_Config_OrderPaymentStatus_NotPaid");
							break;
						case OrderPaymentStatus.PartiallyPaid:
							payInfo += LocManager.GetString("S_Config_OrderPaymentStatus_PartiallyPaid");
							payInfo += $": {order.PartialPaymentAmount:C}";
							payInfo += $", Rimanente: {order.Price - order.PartialPaymentAmount:C}";
							break;
						case OrderPaymentStatus.TotallyPaid:
							payInfo += LocManager.GetString("S_Config_OrderPaymentStatus_TotallyPaid");
							break;
					}

					payInfo += $", Totale: {order.Price:C}";
					payInfo += "]";
				}

				// Customer name, phone and email are joined with commas, and empty ones are
				// skipped.
				var tips = new[] { order.EndUserName, order.EndUserPhone, order.EndUserEmail };
				var allFilledTips = tips.Where(x => StringUtils.HasContent(x))
				                        .ToList();
				var details = allFilledTips.Count == 0
					              ? string.Empty
					              : string.Join(", ", allFilledTips.ToArray());

				var selvaLorDetails = order.IsFromSelvaLor
					                     ? DiLandApp.Core
					                                .SystemSettings
					                                .SelvaLorButtonText
					                     : string.Empty;

				//2. Creazione dell'ODLine
				var displayNameNode = new TreeViewItem {
					Header = string.Join(" - ", new[] { order.DisplayedNumber.ToString(), details, selvaLorDetails, payInfo }
						            .Where(x => StringUtils.HasContent(x))),
					DataContext = order
				};

				// The header joins the displayed number, the customer details, the SelvaLor text
				// and the payment info with " - ", leaving out empty parts. The order is the
				// node's DataContext, which GetSelectedItems reads.
				var orderNode = displayNameNode;

				// A match on uniqueIdOrderToExpand is used up at once, so only one rebuild selects
				// that order.
				if (order.GlobalUniqueId.Equals(uniqueIdOrderToExpand))
				{
					uniqueIdOrderToExpand = Guid.Empty;
					selectedNode = orderNode;
				}

				// Lines without a Product are left out, and the rest are sorted by
				// NameInCentimetersOrInches. Each child shows the product, the channel's profile
				// and name, and the envelope number, or "#" when there is no envelope.
				var orderLines = order.Lines.Where(x => x.Product != null)
				                      .OrderBy(x => x.Product.NameInCentimetersOrInches);

				foreach (var orderLine in orderLines)
				{
					var envelopeNum = "#";
					if (orderLine.OrderEnvelope != null)
					{
						envelopeNum = orderLine.OrderEnvelope.Number;
					}

					var singleOrderLineSummary = orderLine.GetSingleOrderLineSummary("en");
					var quantity = singleOrderLineSummary.Quantity;

					var channelDisplayName = string.Empty;
					if (orderLine.OutputProfileChannel != null)
					{
						channelDisplayName = " - " + orderLine.OutputProfileChannel.OutputProfileName + " - " + orderLine.OutputProfileChannel.Name;
					}

					var displayName = ViewState.LocManager.GetString("S_Views_Orders_Envelope", orderLine.ProductFullName + channelDisplayName, envelopeNum);

					var childNode = new TreeViewItem {
						Header = displayName,
						DataContext = orderLine
					};

					// An envelope in Error status turns its line crimson and turns the order node
					// crimson as well.
					if ((orderLine.OrderEnvelope != null) && (orderLine.OrderEnvelope.Status == OrderEnvelopeStatus.Error))
					{
						childNode.Foreground = Brushes.Crimson;
						orderNode.Foreground = childNode.Foreground;
					}

					orderNode.Items
					         .Add(childNode);
				}

				// Lines with IsItemProduct are added after the product lines and labelled only
				// with ProductFullName.
				var orderItems = order.Lines.Where(x => x.IsItemProduct);
				foreach (var orderItem in orderItems)
				{
					var singleOrderLineSummary = orderItem.GetSingleOrderLineSummary("en");
					var quantity = singleOrderLineSummary.Quantity;

					var displayName = orderItem.ProductFullName;

					var childNode = new TreeViewItem {
						Header = displayName,
						DataContext = orderItem
					};

					orderNode.Items
					         .Add(childNode);
				}

				// Orders with no child nodes are not added, and the loop below likewise drops days
				// that end up empty.
				if (orderNode.Items.Count > 0)
				{
					dateNode.Items
					        .Add(orderNode);
				}
			}

			foreach (var dateNode in baseDateNodes)
			{
				if (dateNode.Items.Count > 0)
				{
					treeView.Items
					        .Add(dateNode);
				}
			}

			// Visualizzazione del nodo parent in modo che sia selezionato
			if (selectedNode != null)
			{
				// Expands the chosen node and every ancestor up to the root, then selects it.
				// Setting IsSelected raises SelectedItemChanged, which refreshes the previews.
				selectedNode.IsExpanded = true;

				var node = selectedNode;
				while ((node = node.Parent as TreeViewItem) != null)
				{
					node.IsExpanded = true;
				}

				selectedNode.IsSelected = true;
			}
		}

		private void WhenDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateCurrentImages();
		}

		private void WhenListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateCurrentImages();
		}

		private void WhenTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			UpdateCurrentImages();
		}

		#endregion

		#region Nested types

		/// <summary>
		/// Renders a small preview for each page of the line's composition, caches each one as a
		/// JPEG file, and assigns it to the given page objects by position. It runs on an STA
		/// thread, as WPF rendering requires, and cannot be cancelled.
		/// </summary>
		private class FlexyCompositionPreviewPagesGeneratorJob : Job
		{
			private readonly OrderLine orderLine;
			private readonly IList<FlexyPage> pages;

			public FlexyCompositionPreviewPagesGeneratorJob(OrderLine orderLine, IList<FlexyPage> pages)
			{
				this.orderLine = orderLine;
				this.pages = pages;
			}

			public override bool CancellationSupported => false;

			public override bool ProgressSupported => base.ProgressSupported;

			/// <summary>
			/// Progress moves one step per page.
			/// </summary>
			protected override int GetProgressMaximum()
			{
				return pages.Count;
			}

			protected override ApartmentState GetThreadApartmentState()
			{
				return ApartmentState.STA;
			}

			protected override void OnExecute()
			{
				// The composition is read again from the line, and its pages are matched by index
				// to the list passed in. In UpdateCurrentImages both come from GetFlexyComposition
				// of the same line.
				var s_orderLinesPages = orderLine.GetFlexyComposition()
				                                 .Pages;
				var cacheDirectory = orderLine.Order
				                              .FullImagesDirectory
				                              .GetChildDirectory("PP");

				var i = 0;
				foreach (var flexyPage in s_orderLinesPages)
				{
					// The cache file name is a hash of the page's XML, so an unchanged page reuses
					// its file in the "PP" subfolder and any change produces a new file.
					var fileName = StringUtils.Hash(flexyPage.GetNode()
					                                         .ToString()) + ".jpg";
					var file = cacheDirectory.GetChildFile(fileName);
					if (!file.Exists)
					{
						// A preview is rendered only when its file is missing, at 200 by 200 and
						// 96 dpi.
						WindowsUtils.SaveToFile(flexyPage.RenderToPreviewElement(new Size(200, 200)), 96, 96, file.FullName, 90);
					}

					// The icon is always loaded from the file, whether it was just rendered or
					// already cached.
					pages[i].SmallIconImage = ImagingUtils.GetBitmapImage(file.FullName, true);

					IncrementProgressValue(1);

					i++;
				}
			}
		}

		#endregion
	}
}
