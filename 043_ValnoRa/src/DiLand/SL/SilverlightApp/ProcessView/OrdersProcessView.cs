/*
 * Shows the saved orders in a grid and, for the selected row, a strip of preview images, from
 * which the user can edit, delete, print, export or import orders. Refresh reads the orders index
 * and each order's Order.xml and turns every order into one or more grid rows (Key). Changing the
 * grid selection fills the list box lb with previews whose Tag carries the PhotoItem, and the
 * print actions rely on that list box. The print actions turn the selection into OrderJob lists
 * for the jobs manager. Export and import first ask for a folder through selectDirManager and
 * finish in selectDirManager_Selected, which branches on the session id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using ValnoRa.ZenmeNix.Flexy;
using System.IO;
using System.Windows.Data;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.SL.SilverlightApp.Controls;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation;
using ValnoRa.DiLand.SL.ServerInterface;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Utils;
using ValnoRa.Base.SL.SilverlightApp.Navigation;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using System.Globalization;
using System.Threading;
using System.Xml.Linq;
using System.Windows.Threading;
using System.Collections;

namespace ValnoRa.DiLand.SL.SilverlightApp.ProcessView {
	public partial class OrdersProcessView : UserControl {
		/// <summary>
		/// Used by EditOrder to find the navigator; it is set only by the constructor that takes a
		/// parent.
		/// </summary>
		private readonly DependencyObject parent;
		/// <summary>
		/// Rows bound to the grid; Refresh rebuilds it and DeleteOrder removes single rows from it.
		/// </summary>
		private readonly ObservableCollection<Key> source = new ObservableCollection<Key>();
		/// <summary>
		/// Folder picker shared by import and both exports; its Selected and Discarded events are
		/// hooked in the constructor and it is ended on Unloaded.
		/// </summary>
		private readonly SelectDirManager selectDirManager = new SelectDirManager();

		/// <summary>
		/// One grid row: either a single composition of an order (CompositionId set, Photos empty)
		/// or the photos of one order that share a product and paper type (CompositionId null).
		/// </summary>
		public class Key {
			public string OrderId { get; set; }
			public string CompositionId { get; set; }
			public string Name { get; set; }
			public string DateTime { get; set; }
			public string ProductId { get; set; }
			public string Product { get; set; }
			public string Format { get; set; }
			public string DirectoryName { get; set; }
			public int OrderNumber { get; set; }
			public string IsProcessed { get; set; }
			public bool IsDemo { get; set; }
			public bool IsImported { get; set; }
			public PaperType PaperType { get; set; }
			public string PaperTypeName { get; set; }
			public List<PhotoItem> Photos { get; set; }

			/// <summary>
			/// A null photo sequence gives an empty list, so Photos is never null and callers can
			/// test Photos.Count directly.
			/// </summary>
			public Key(IEnumerable<PhotoItem> photos) {
				Photos = new List<PhotoItem>();
				if (photos != null) {
					Photos.AddRange(photos);
				}
			}
		}

		/// <summary>
		/// Builds the grid columns by hand, so the column set depends on the mode read at
		/// construction time.
		/// </summary>
		public OrdersProcessView() {
			InitializeComponent();

			// Customer mode hides the detail and full action panels, shows only the user actions
			// and leaves out the order number and processed columns.
			if (DiLandApp.Core.IsInCustomerMode) {
				panelDetailActions.Visibility = System.Windows.Visibility.Collapsed;
				actionsFull.Visibility = System.Windows.Visibility.Collapsed;
				actionsUser.Visibility = System.Windows.Visibility.Visible;
				g.Columns.Add(new DataGridTextColumn { Binding = new Binding("DateTime"), Header = LocManager.GetString("S_Columns_Orders_Date") });
				g.Columns.Add(new DataGridTextColumn { Binding = new Binding("Name"), Header = LocManager.GetString("S_Columns_Orders_EndUserName") });
				g.Columns.Add(new DataGridTextColumn { Binding = new Binding("Product"), Header = LocManager.GetString("S_Columns_Orders_CreableTypeName") });
				g.Columns.Add(new DataGridTextColumn { Binding = new Binding("Format"), Header = LocManager.GetString("S_Columns_Orders_ProductNameInCentimetersOrInches") });
			}
			else {
				panelDetailActions.Visibility = System.Windows.Visibility.Visible;
				actionsFull.Visibility = System.Windows.Visibility.Visible;
				actionsUser.Visibility = System.Windows.Visibility.Collapsed;
				g.Columns.Add(new DataGridTextColumn { Binding = new Binding("OrderNumber"), Header = LocManager.GetString("S_Columns_Orders_Number") });
				g.Columns.Add(new DataGridTextColumn { Binding = new Binding("DateTime"), Header = LocManager.GetString("S_Columns_Orders_Date") });
				g.Columns.Add(new DataGridTextColumn { Binding = new Binding("Name"), Header = LocManager.GetString("S_Columns_Orders_EndUserName") });
				g.Columns.Add(new DataGridTextColumn { Binding = new Binding("IsProcessed"), Header = LocManager.GetString("S_Columns_Orders_Processed") });
				g.Columns.Add(new DataGridTextColumn { Binding = new Binding("Product"), Header = LocManager.GetString("S_Columns_Orders_CreableTypeName") });
				g.Columns.Add(new DataGridTextColumn { Binding = new Binding("Format"), Header = LocManager.GetString("S_Columns_Orders_ProductNameInCentimetersOrInches") });
			}

			// Loading attaches the selection handler and fills the grid, so the grid stays empty
			// until the control is loaded.
			Loaded += WhenLoaded;
			// Ends the folder picker when the view leaves the visual tree.
			Unloaded += (s, e) => selectDirManager.End();
			selectDirManager.Selected += new EventHandler<SelectedDirEventArgs>(selectDirManager_Selected);
			// If the user cancels the folder picker, the wait indicator shown by the export or
			// import action is hidden again on the UI thread.
			selectDirManager.Discarded += (ss, ee) => Dispatcher.BeginInvoke(new Action(() => ViewUtils.HideWait(this)));
		}

		/// <summary>
		/// Use this constructor when EditOrder must work, since it needs the parent to find a
		/// navigator.
		/// </summary>
		public OrdersProcessView(DependencyObject parent)
			: this() {
			this.parent = parent;
		}

		/// <summary>
		/// Closes this dialog before opening the order editor for the row's directory, and does
		/// nothing when no row is selected or no navigator is found.
		/// </summary>
		private void EditOrder(object sender, RoutedEventArgs e) {
			Key row = g.SelectedItem as Key;
			if (row != null) {
				var navigator = ViewUtils.GetNavigator(parent);
				if (navigator != null) {
					ViewUtils.CloseDialog(this, null);
					navigator.StartTask(new OpenOrderViewTask(row.DirectoryName), false, true);
				}
			}
		}

		/// <summary>
		/// After confirmation, sets IsDeleted on the entry in the orders index and saves the index,
		/// then removes the row from the grid.
		/// </summary>
		private void DeleteOrder(object sender, RoutedEventArgs e) {
			Key row = g.SelectedItem as Key;
			if (row != null && DialogUtils.ShowQuestion(this, LocManager.GetString("S_Views_Orders_DeleteConfirmation"))) {
				try {
					var orders = DiLandApp.Core.GetOrders();
					var orderInfo = orders.Object.FirstOrDefault(x => x.OrderId == row.OrderId);
					if (orderInfo != null) {
						// The order's folder is left on disk; Refresh simply skips entries marked
						// as deleted.
						orderInfo.IsDeleted = true;
						orders.SaveTo(DiLandRepository.Current.OrdersFile.FullName);
						source.Remove(row);
						// After the row is removed, the preview panel stays visible only if the
						// grid still has a selected row.
						if (g.SelectedItem == null) {
							lb.Items.Clear();
							panelDetail.Visibility = System.Windows.Visibility.Collapsed;
						}
						else {
							panelDetail.Visibility = System.Windows.Visibility.Visible;
						}
					}
				}
				catch (Exception ex) {
					// Any failure while reading or saving the index is shown as the full exception
					// text through the dispatcher.
					Application.Current.Dispatcher.InvokeAsync(() => {
						MessageBox.Show(ex.ToString());
					});
				}
			}
		}

		/// <summary>
		/// Already processed orders are queued again for printing; unprocessed ones are opened in
		/// the editor instead.
		/// </summary>
		private void ProcessOrder(object sender, RoutedEventArgs e) {
			Key row = g.SelectedItem as Key;
			if (row != null) {
				var order = GetOrder(row.OrderId);
				if (order != null) {
					// A stored error is cleared and saved before the jobs are queued again, so the
					// order no longer carries it.
					if (order.IsProcessed) {
						order.PrepareAfterLoad();
						if (order.Error != null) {
							order.Error = null;
							order.Save();
						}
						var orderJobs = order.GetJobs();
						DiLandApp.Core.JobsManager.AddJobs(orderJobs);
						DialogUtils.ShowInformation(this, LocManager.GetString("S_Views_OrderProcessed_Message"));
					}
					else {
						// EditOrder reads the selection again, so it acts on the same row.
						EditOrder(sender, e);
					}
				}
			}
		}

		/// <summary>
		/// Queues only the page or photo selected in the preview strip, together with its other
		/// side when the composition has back pages.
		/// </summary>
		private void PrintPage(object sender, RoutedEventArgs e) {
			Key row = g.SelectedItem as Key;
			if (row != null) {
				var index = lb.SelectedIndex;
				Order order = GetOrder(row.OrderId);
				if (order != null) {
					order.PrepareAfterLoad();
					var jobs = new List<OrderJob>();

					// For a composition row, the list box position is used directly as an index
					// into that composition's jobs.
					if (row.CompositionId != null && index >= 0) {
						var items = order.GetJobs();
						var orderJobs = items.Where(x => x.ItemId == row.CompositionId).ToList();
						// A composition has back pages if any of its jobs is not a front page;
						// fronts and backs are then taken as adjacent pairs.
						var hasBack = orderJobs.FirstOrDefault(x => !x.IsFront) != null;
						// Example: jobs [F0, B0, F1, B1] and index 2 pick F1, and B1 at index 3 is
						// added after it; index 3 picks B1, and F1 is inserted before it.
						var selected = orderJobs.ElementAt(index);
						jobs.Add(selected);
						if (hasBack) {
							if (selected.IsFront) {
								jobs.Add(orderJobs.ElementAt(index + 1));
							}
							else {
								jobs.Insert(0, orderJobs.ElementAt(index - 1));
							}
						}
					}
					else {
						// For a photo row, the job is found through the PhotoItem kept in the
						// selected preview's Tag, matched by job ItemId.
						if (row.Photos.Count > 0) {
							var selected = lb.SelectedItem as FrameworkElement;
							// Previews of compositions are added with a null Tag, so selecting one
							// of them queues nothing here.
							if (selected != null && selected.Tag is PhotoItem) {
								var photo = selected.Tag as PhotoItem;
								var items = order.GetJobs().ToList();
								var orderJob = items.First(x => x.ItemId == photo.Id);
								jobs.Add(orderJob);
							}
						}
					}

					if (jobs.Count > 0) {
						DiLandApp.Core.JobsManager.AddJobs(jobs);
						DialogUtils.ShowInformation(this, LocManager.GetString("S_Views_OrderProcessed_Message"));
					}
				}
			}
		}

		/// <summary>
		/// Queues the selected page or photo and every later one in the preview strip.
		/// </summary>
		private void PrintUntilEnd(object sender, RoutedEventArgs e) {
			Key row = g.SelectedItem as Key;
			if (row != null) {
				var index = lb.SelectedIndex;
				Order order = GetOrder(row.OrderId);
				if (order != null) {
					order.PrepareAfterLoad();

					var jobs = new List<OrderJob>();
					if (row.CompositionId != null && index >= 0) {
						var items = order.GetJobs();
						var orderJobs = items.Where(x => x.ItemId == row.CompositionId).ToList();
						var hasBack = orderJobs.FirstOrDefault(x => !x.IsFront) != null;
						var selected = orderJobs.ElementAt(index);
						// All of the composition's jobs are copied and the ones before the
						// selection are removed.
						jobs.AddRange(orderJobs);
						jobs.RemoveRange(0, index);
						// Example: jobs [F0, B0, F1, B1] and index 3 leave [B1], and F1 is put
						// back in front so the sheet stays whole.
						if (hasBack && !selected.IsFront) {
							jobs.Insert(0, orderJobs.ElementAt(index - 1));
						}
					}
					else {
						if (row.Photos.Count > 0) {
							var selected = lb.SelectedItem as FrameworkElement;
							if (selected != null) {
								var items = order.GetJobs().ToList();
								// Goes through the previews from the selected position to the end
								// and queues the job of each PhotoItem it finds.
								for (int i = index; i < lb.Items.Count; i++) {
									var photo = (lb.Items[i] as FrameworkElement).Tag as PhotoItem;
									// Skips previews without a PhotoItem tag, such as rendered
									// composition pages.
									if (photo == null) { continue; }
									var orderJob = items.First(x => x.ItemId == photo.Id);
									jobs.Add(orderJob);
								}

							}
						}
					}

					if (jobs.Count > 0) {
						DiLandApp.Core.JobsManager.AddJobs(jobs);
						DialogUtils.ShowInformation(this, LocManager.GetString("S_Views_OrderProcessed_Message"));
					}
				}
			}
		}

		/// <summary>
		/// The selection handler is attached here, before the first Refresh, so a selection made
		/// after loading fills the previews.
		/// </summary>
		private void WhenLoaded(object sender, RoutedEventArgs e) {
			DialogControl.ExpandToMax(this);
			g.SelectionChanged += new SelectionChangedEventHandler(WhenGridSelectionChanged);
			Refresh();
		}

		/// <summary>
		/// Shows the wait indicator and asks for a target folder; the copy itself runs in
		/// selectDirManager_Selected, which reads the row back from e.UserObject.
		/// </summary>
		private void ExportPhotos(object sender, RoutedEventArgs e) {
			Key row = g.SelectedItem as Key;
			if (row != null) {
				ViewUtils.DisplayWait(this);
				selectDirManager.Open("ExportPhotos", "ExportPhotos", row);
			}
		}

		/// <summary>
		/// Same folder request as ExportPhotos but with "ExportOrder" as an argument, so the
		/// handler copies rendered pages instead of the original photos.
		/// </summary>
		private void ExportOrder(object sender, RoutedEventArgs e) {
			Key row = g.SelectedItem as Key;
			if (row != null) {
				ViewUtils.DisplayWait(this);
				selectDirManager.Open("ExportPhotos", "ExportOrder", row);
			}
		}

		/// <summary>
		/// Finishes the import or an export once a folder is chosen; the wait indicator is shown at
		/// the start and hidden at the end on every path.
		/// </summary>
		private void selectDirManager_Selected(object sender, SelectedDirEventArgs e) {
			// Shown through the dispatcher because this handler may be called from a thread other
			// than the UI thread.
			Dispatcher.BeginInvoke(new Action(() => ViewUtils.DisplayWait(this)));
			// Import returns the number of orders saved; the grid is then rebuilt and the count is
			// reported on the UI thread.
			if (e.SessionId == "ImportOrder") {
				int count = 0;
				count = Import(e.SelectedDirectory);
				Dispatcher.BeginInvoke(new Action(() => {
					Refresh();
					DialogUtils.ShowInformation(this, LocManager.GetString("S_Views_Orders_ImportOrders_Result", count));
				}));
			}
			else {
				// Exports rendered output into the folder layout "<number>-<name>/<format> <paper
				// type>", with both names cleaned for use as file names.
				if (e.SessionId == "ExportOrder") {
					var row = e.UserObject as Key;
					var directoryExport = new DirectoryInfoEx(e.SelectedDirectory, true);
					var rowDir = directoryExport.GetChildDirectory(PathUtils.GetStrongPurgedFileName(string.Format("{0}-{1}", row.OrderNumber, row.Name)), true);
					var itemDir = rowDir.GetChildDirectory(PathUtils.GetStrongPurgedFileName(string.Format("{0} {1}", row.Format, row.PaperTypeName)), true);
					var sourceDir = DiLandRepository.Current.OrdersDirectory.GetChildDirectory(row.DirectoryName);
					if (sourceDir.Exists) {
						if (row.CompositionId != null) {
							// For a composition, every rendered jpg in the order's composition
							// subfolder is copied with a "P_" prefix.
							var sourceCompDir = sourceDir.GetChildDirectory(row.CompositionId);
							if (sourceCompDir.Exists) {
								var images = sourceCompDir.GetFiles("*.jpg");
								foreach (var item in images) {
									var destination = Path.Combine(itemDir.FullName, "P_" + item.Name);
									item.CopyTo(destination, true);
								}
							}
						}
						else {
							// For photo rows, each photo's "<Id>.jpg" in the order folder is
							// copied as "P_<quantity>-<original name>", and files that are missing
							// are skipped.
							foreach (var item in row.Photos) {
								var source = sourceDir.GetChildFile(item.Id + ".jpg");
								if (source != null && source.Exists) {
									var destination = Path.Combine(itemDir.FullName, "P_" + item.Quantity + "-" + Path.GetFileName(item.Name));
									source.CopyTo(destination, true);
								}
							}
						}
					}
				}
				else if (e.SessionId == "ExportPhotos") {
					var row = e.UserObject as Key;
					var directoryExport = new DirectoryInfoEx(e.SelectedDirectory, true);
					var rowDir = directoryExport.GetChildDirectory(PathUtils.GetStrongPurgedFileName(string.Format("{0}-{1}", row.OrderNumber, row.Name)), true);
					var itemDir = rowDir.GetChildDirectory(PathUtils.GetStrongPurgedFileName(string.Format("{0} {1}" ,row.Format, row.PaperTypeName)), true);

					if (row.CompositionId != null) {
						var order = GetOrder(row.OrderId);
						if (order != null) {
							var composition = order.Compositions.FirstOrDefault(x => x.CompositionOrderItemId == row.CompositionId);
							if (composition != null) {
								// The composition is parsed from its stored XML on the UI thread,
								// and only the selected photos that the composition references are
								// copied.
								DiLandApp.Core.RunSyncUI(() => {
									composition.Composition = new FlexyComposition(XElement.Parse(composition.CompositionAsXml));
									// OrderDirectory is set on the photos first, so that FullFile
									// resolves inside this order's folder.
									var photos = order.Photos.Where(x => x.IsSelected).ToList();
									foreach (var item in photos) {
										item.OrderDirectory = order.Directory;
									}
									var compositionPhotos = GetPhotoItemByComposition(photos, composition);
									foreach (var photo in compositionPhotos) {
										var file = photo.FullFile;
										if (file.Exists) {
											var destination = Path.Combine(itemDir.FullName, photo.Quantity + "-" + Path.GetFileName(photo.Name));
											file.CopyTo(destination, true);
										}
									}
								});
							}
						}
					}
					else {
						// Photo rows already carry their photos, so their files are copied
						// directly.
						foreach (var item in row.Photos) {
							var file = item.FullFile;
							if (file.Exists) {
								var destination = Path.Combine(itemDir.FullName, item.Quantity + "-" + Path.GetFileName(item.Name));
								file.CopyTo(destination, true);
							}
						}
					}
				}
			}
			// Hides the wait indicator on every path, including the import branch after the result
			// message has been queued.
			Dispatcher.BeginInvoke(new Action(() => ViewUtils.HideWait(this)));
		}

		/// <summary>
		/// Fills the detail area for the selected row, unless the order is still being prepared for
		/// printing.
		/// </summary>
		private void WhenGridSelectionChanged(object sender, SelectionChangedEventArgs e) {
			Key row = g.SelectedItem as Key;
			if (row != null) {
				Order order = GetOrder(row.OrderId);
				if (order == null) {
					return;
				}
				// An order counts as being prepared while its directory name is in the processing
				// manager's list.
				var orderPrepare = DiLandApp.Core.ProcessingOrderManager.GetOrdersToPropare();
				var isPreparing = orderPrepare.Contains(row.DirectoryName);
				if (isPreparing) {
					order.PrepareAfterLoad();

					// Once every job's output file exists, the order is taken off the preparing
					// list and treated as ready.
					if (order.GetJobs().All(x => File.Exists(x.FileName))) {
						DiLandApp.Core.ProcessingOrderManager.RemoveOrder(order.DirectoryName);
						isPreparing = false;
					}
				}
				// The full action bar is made fully transparent while preparing, so its buttons
				// cannot be seen.
				actionsFull.Opacity = isPreparing ? 0 : 1;
				// Old previews are cleared through the dispatcher, and new ones are added the same
				// way, so they are added after the clear.
				Application.Current.Dispatcher.InvokeAsync(() => lb.Items.Clear());
				// Imported orders that have not been processed get no detail panel.
				panelDetail.Visibility = order.IsImported && !order.IsProcessed ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
				// While preparing, the preview strip is left empty.
				if (isPreparing) {
					return;
				}

				// Compositions show their rendered pages; plain photos show their thumbnail tagged
				// with the PhotoItem, which the print actions need.
				var orderDir = DiLandRepository.Current.OrdersDirectory.GetChildDirectory(row.DirectoryName);
				if (orderDir.Exists) {
					if (row.CompositionId != null) {
						RenderPreviewComposition(orderDir, row.CompositionId);
					}
					else {
						foreach (var item in row.Photos) {
							if (item.CompositionOrderItem != null) {
								RenderPreviewComposition(orderDir, item.CompositionOrderItem.CompositionOrderItemId);
							}
							else {
								var thumb = item.ThumbFile;
								if (thumb.Exists) {
									AppendOrderPreviewItem(thumb.FullName, item);
								}
							}
						}
					}
				}

				// Scrolls the preview strip back to the start for the new selection.
				var scrollview = ValnoRa.Base.WindowsUtils.GetVisualChildren<ScrollViewer>(lb).FirstOrDefault();
				if (scrollview != null) {
					scrollview.ScrollToTop();
				}
			}
		}

		/// <summary>
		/// Shows the rendered pages of one composition, making thumbnails in a sibling folder
		/// "&lt;compositionId&gt;-T" the first time they are needed.
		/// </summary>
		private void RenderPreviewComposition(DirectoryInfoEx orderDirectory, string compositionId) {
			var renderDir = orderDirectory.GetChildDirectory(compositionId);
			var renderThumbDir = orderDirectory.GetChildDirectory(compositionId + "-T");

			if (renderDir.Exists) {
				// The thumbnail folder is created only when rendered pages exist.
				renderThumbDir.Require();

					var thumbs = new List<string>();
					// Thumbnails are made in the background with a progress report; the second
					// action adds them to the strip once all are ready.
					ViewUtils.RunAsyncAction(this,
						() => {
							var files = renderDir.GetFiles("*.jpg");
							int i = 0;
							ViewUtils.WaitUpdateProgress(this, i++, files.Count);
							foreach (var file in files) {
								var thumbFile = renderThumbDir.GetChildFile(file.Name);
								if (!thumbFile.Exists) {
									// Existing thumbnails are reused; missing ones are written
									// with their longest side reduced to 200 pixels.
									LeadtoolsImagingUtils.PrepareImage(file.FullName, thumbFile.FullName, new ImageCorrection() { MaxSize = 200 });
								}
								thumbs.Add(thumbFile.FullName);
								ViewUtils.WaitUpdateProgress(this, i++, files.Count);
							}
						},
						() => {
							foreach (var item in thumbs) {
								AppendOrderPreviewItem(item, null);
							}
						});
			}
		}

		// Carica le immagini di preview
		private void AppendOrderPreviewItem(string imagePath, PhotoItem p) {
			// Each preview is 170 wide and 20 less than the list box height.
			var width = 170;
			var height = lb.Height - 20;

			TextBlock tname = null;
			// The Tag keeps the PhotoItem, or null for composition pages, and PrintPage and
			// PrintUntilEnd read it back.
			var d = new DockPanel() { Tag = p, Width = width, Height = height, LastChildFill = true };
			if (p != null && !string.IsNullOrWhiteSpace(p.Name)) {
				tname = new TextBlock() {
					Text = p.Name,
					TextAlignment = TextAlignment.Center,
					HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
					FontSize = 12,
					TextTrimming = TextTrimming.CharacterEllipsis,
				};
				d.Children.Add(tname);
				// The name is docked at the bottom so that the image, added last, fills the rest
				// of the panel.
				DockPanel.SetDock(tname, Dock.Bottom);
			}
			d.Children.Add(new Image() {
				Source = ImagingUtils.GetBitmapImage(imagePath),
				Margin = new Thickness(10),
			});

			// The preview is added through the dispatcher, because this method is also called from
			// the completion of RenderPreviewComposition.
			Application.Current.Dispatcher.InvokeAsync(() => lb.Items.Add(d));
		}

		/// <summary>
		/// Shows the wait indicator and asks for a folder; the import itself runs in
		/// selectDirManager_Selected.
		/// </summary>
		private void ImportOrder(object sender, RoutedEventArgs e) {
			ViewUtils.DisplayWait(this);
			selectDirManager.Open("ImportOrder", "ImportOrder", null);
		}

		/// <summary>
		/// Imports one ".order" folder or every ".order" folder directly under the chosen one, and
		/// returns how many orders were saved.
		/// </summary>
		private int Import(string dir) {
			// Only the first level is searched for ".order" folders; a chosen path ending in
			// ".order" is taken as a single order.
			var dirs = dir.EndsWith(".order") ? new List<string> { dir } : Directory.EnumerateDirectories(dir, "*.order").ToList();
			// No order folders: nothing is done and 0 is returned.
			if (dirs.Count() == 0) { return 0; }
			// The progress bar is used only for more than one order and is reset to 0 of the
			// total.
			if (dirs.Count() > 1) {
				// Inizializza barra di progresso
				ViewUtils.WaitUpdateProgress(this, 0, dirs.Count());
				Thread.Sleep(100);
			}
			// Counts only the orders that were saved; failed folders are not included.
			int count = 0;

      foreach (var sourceOrderDir in dirs) {
				// Each folder is imported inside its own try block, so a failing order is skipped
				// and the rest go on.
				try {
					var sourceOrderFile = Path.Combine(sourceOrderDir, "PhotoBookPlusD.xml");
					if (!File.Exists(sourceOrderFile)) { continue; }
					var xdoc = XElement.Parse(File.ReadAllText(sourceOrderFile));
					// Sizes and positions are converted from 96 to 300 DPI further down only when
					// Sys_SoftwareType is "pc", compared without regard to case.
					var  fromPc = xdoc.GetAttributeValueOrDefault("Sys_SoftwareType", string.Empty).ToLower() == "pc";
					var order = new Order();

					// Loose jpgs are copied into the new order folder: "O_x.jpg" becomes "x-R.jpg"
					// with a thumbnail "x-T.jpg", and any other "y.jpg" becomes "y-F.jpg".
					foreach (var oldFile in Directory.EnumerateFiles(sourceOrderDir, "*.jpg")) {
						var newFileName = Path.GetFileNameWithoutExtension(oldFile);
						var isRenderPhoto = newFileName.StartsWith("O_");
						var renderPostFix = isRenderPhoto ? "-R" : "-F";
						// Replace removes every "O_" in the name, not only the one at the start.
						newFileName = newFileName.Replace("O_", string.Empty);
						var newFile = Path.Combine(order.Directory.FullName, newFileName + renderPostFix + ".jpg");
						File.Copy(oldFile, newFile, true);
						if (isRenderPhoto) {
							var thumb = Path.Combine(order.Directory.FullName, newFileName + "-T.jpg");
							CreateReducedImage(newFile, thumb, PhotoItem.ThumbMaxSize);
						}
					}

					// Importazione immagini di sfondo
					var oldBackgroundDirName = new DirectoryInfoEx(Path.Combine(sourceOrderDir, "Background"), true);
					// Background files without an extension are renamed to ".jpg", and "-TINY"
					// copies with a longest side of 700 are made.
					if (oldBackgroundDirName.Exists) {
						var newBackgroundDirName = order.Directory.GetChildDirectory("Background", true);
						oldBackgroundDirName.CopyTo(newBackgroundDirName.FullName);

						foreach (var newBackgroundFile in newBackgroundDirName.GetFiles("*")) {
							if (newBackgroundFile.Extension == string.Empty) {
								newBackgroundFile.MoveTo(newBackgroundFile.GetFileWithChangedExtension(".jpg").FullName, true);
							}
						}
						CreateReducedImages(newBackgroundDirName.FullName, "-TINY", 700);
					}
					
					// Importazione clipart
					var oldClipartDirName = new DirectoryInfoEx(Path.Combine(sourceOrderDir, "Clipart"), true);                    
					// Cliparts are copied and get "-TINY" copies with a longest side of 100.
					if (oldClipartDirName.Exists) {
						var newClipartDirName = order.Directory.GetChildDirectory("Clipart", true);
						oldClipartDirName.CopyTo(newClipartDirName.FullName);
						CreateReducedImages(newClipartDirName.FullName, "-TINY", 100);
					}

					// Importazioni font
					var oldFontDirName = new DirectoryInfoEx(Path.Combine(sourceOrderDir, "Font"), true);
					// Fonts are copied unchanged.
					if (oldFontDirName.Exists) {
						var newFontDirName = order.Directory.GetChildDirectory("Font", true);
						oldFontDirName.CopyTo(newFontDirName.FullName);
					}

					// The order lines are parsed, the order is saved and the count is raised on
					// the UI thread, so a folder is counted only after Save has run.
					DiLandApp.Core.RunSyncUI(() => {
						foreach (var item in xdoc.Descendants("OrderLine")) {
							// Lines whose product cannot be matched, or whose product is not a
							// composition, are skipped.
							var product = GetBestProduct(item);
							// Missing attributes take the defaults given here, for example
							// quantity 1, calendar year next year and glossy paper.
							if (product != null && product.IsComposition) {

								#region COMPOSITIONORDERITEM PARSING
								var comp = new CompositionOrderItem() {
									Quantity = item.GetAttributeValueOrDefault<int>("Quantity", 1),
									CalendarMonth = item.GetAttributeValueOrDefault<int>("CalendarMonth", 0),
									CalendarRegion = item.GetAttributeValueOrDefault("CalendarRegion", "IT"),
									CalendarYear = item.GetAttributeValueOrDefault<int>("CalendarYear", DateTime.Today.Year + 1),
									Composition = new FlexyComposition(XElement.Parse(item.GetAttributeValueOrDefault("FlexyCompositionXml", string.Empty))),
									PaperType = item.GetAttributeEnumValueOrDefault<PaperType>("PaperType", PaperType.Glossy),
									Product = product,
									ProductId = product.Id,
									PhotoBookTitle = item.GetAttributeValueOrDefault("PhotoBookTitle", string.Empty)
								};
								#endregion

								#region PHOTOITEM OF COMPOSITIONORDERITEM PARSING
								// Each image of the line is copied as "<FlexyImageRefId>-F.jpg"
								// and, when an "O_" render exists, as "<FlexyImageRefId>-R.jpg".
								foreach (var compPhoto in item.Descendants("OrderImageOrderLineImage")) {
									var oldFileName = compPhoto.GetAttributeValueOrDefault("FileName", string.Empty);
									var sourceFile = Path.Combine(sourceOrderDir, oldFileName);
									var renderSourceFile = Path.Combine(sourceOrderDir, "O_" + oldFileName);

									// The file is used only when its path stays inside the source
									// order folder and the file exists.
									if (IsInsideDirectory(sourceOrderDir, sourceFile) && File.Exists(sourceFile)) {
										/*
										 * FlexyImageRefId contiene un nome univoco, a questo nome si aggiunge la post fix
										 * -R per file in rendering e -F per il file del composition
										 * */
										var flexyImageRefId = Path.GetFileNameWithoutExtension(compPhoto.GetAttributeValueOrDefault("FlexyImageRefId", string.Empty));
										// Images without a reference id get no file and no
										// PhotoItem.
										if (!string.IsNullOrWhiteSpace(flexyImageRefId)) {
											var newFileName = order.Directory.GetChildFile(flexyImageRefId + "-F.jpg").FullName;
											var newRenderFileName = order.Directory.GetChildFile(flexyImageRefId + "-R.jpg").FullName;
											File.Copy(sourceFile, newFileName, true);
											if (IsInsideDirectory(sourceOrderDir, renderSourceFile) && File.Exists(renderSourceFile)) {
												File.Copy(renderSourceFile, newRenderFileName, true);
											}

											// The PhotoItem points at the "-F" copy and takes its
											// crop, rotation, commands and date taken from the
											// line's attributes.
											var photo = new PhotoItem(order.Directory.GetChildFile(flexyImageRefId + "-F.jpg").FullName, order.Directory) {
												CompositionOrderItemId = comp.CompositionOrderItemId,
												ProductId = product.Id,
												Product = product,
												IsSelected = true,

												Id = flexyImageRefId,
												Name = compPhoto.GetAttributeValueOrDefault("OriginalFileName", string.Empty),

												Position = compPhoto.GetAttributeValueOrDefault("Position", -1),
												Quantity = compPhoto.GetAttributeValueOrDefault("Quantity", 1),
												PixelWidth = compPhoto.GetAttributeValueOrDefault("Width", 0),
												PixelHeight = compPhoto.GetAttributeValueOrDefault("Height", 0),
												Angle = compPhoto.GetAttributeValueOrDefault("Angle", 0),

												ApplyCrop = compPhoto.GetAttributeValueOrDefault("ApplyCrop", true),
												CropRect = new System.Windows.Rect {
													X = compPhoto.GetAttributeValueOrDefault("CropX", 0),
													Y = compPhoto.GetAttributeValueOrDefault("CropY", 0),
													Width = compPhoto.GetAttributeValueOrDefault("CropWidth", 0),
													Height = compPhoto.GetAttributeValueOrDefault("CropHeight", 0),
												},
												Commands = ImageCommandUtils.ConvertStringToCommands(compPhoto.GetAttributeValueOrDefault("Commands", string.Empty)).ToList(),
												DateTaken = compPhoto.GetAttributeExactDateTimeOrDefault("DateTaken", "MM/dd/yyyy HH:mm:ss", DateTime.Today),
											};

											// Only photos built here go into order.Photos; the
											// loose jpgs copied earlier get no PhotoItem.
											order.Photos.Add(photo);
										}
									}
								}
								#endregion

								#region COMPOSITIONORDERITEM APPEND
								// The composition is added before its image references are
								// rewritten below.
								order.Compositions.Add(comp);
								#endregion

								#region CORRECT BACKGROUND AND IMAGE REFID
								// User image references, including page backgrounds, get the
								// prefix "<order directory>/"; references that already have it are
								// left as they are.
								var refIdPrefix = order.DirectoryName + "/";
								foreach (var page in comp.Composition.Pages) {
									var items = page.Items.OfType<FlexyImage>();
									foreach (var image in items) {
										// Only UserImage items are rewritten; other image sources
										// keep their reference.
										if (image.ImageSource == FlexyImageSource.UserImage) {
											var id = Path.GetFileNameWithoutExtension(image.ImageRefId);
											if (!image.ImageRefId.StartsWith(refIdPrefix)) {
												image.ImageRefId = refIdPrefix + image.ImageRefId;
											}
										}
									}
									// A background is rewritten only when it is a FlexyImage from
									// the user's images.
									if (page.Background != null && page.Background is FlexyImage) {
										var background = page.Background as FlexyImage;
										if (background != null) {
											if (background.ImageSource == FlexyImageSource.UserImage) {
												if (!background.ImageRefId.StartsWith(refIdPrefix)) {
													background.ImageRefId = refIdPrefix + background.ImageRefId;
												}
											}
										}
									}
								}
								#endregion

								#region CONVERT 96 DPI TO 300 DPI
								// Layout areas, page sizes and every item's size and position are
								// converted; for example, 48 becomes 150.
								if (fromPc) {
									comp.Composition.LeftPageLayoutArea = this.WpfToPixel(comp.Composition.LeftPageLayoutArea);
									comp.Composition.RightPageLayoutArea = this.WpfToPixel(comp.Composition.RightPageLayoutArea);
									foreach (var page in comp.Composition.Pages) {
										page.LayoutArea = this.WpfToPixel(page.LayoutArea);
										page.BackgroundArea = this.WpfToPixel(page.BackgroundArea);
										page.Width = this.WpfToPixel(page.Width);
										page.Height = this.WpfToPixel(page.Height);
										foreach (var _item in page.Items) {
											_item.Height = this.WpfToPixel(_item.Height);
											_item.Width = this.WpfToPixel(_item.Width);
											_item.X = this.WpfToPixel(_item.X);
											_item.Y = this.WpfToPixel(_item.Y);
										}
									}
								}
								#endregion
							}
						}

					  // The order is marked as imported, saved and not a demo, so it appears in
					  // the grid as an imported order.
					  order.IsImported = true;
						order.IsSaved = true;
						order.IsDemo = false;
						// Number and EndUserName come from the root element, with 0 and an empty
						// name when they are missing.
						order.OrderNumber = xdoc.GetAttributeValueOrDefault("Number", 0);
						order.Name = xdoc.GetAttributeValueOrDefault("EndUserName", string.Empty);
						order.Save();
						// The count is raised only after Save has run.
						count++;
					});

					// Aggiorna barra di progresso
					if (dirs.Count() > 1) {
						// Moves the progress bar to the number of orders saved so far.
						ViewUtils.WaitUpdateProgress(this, count, dirs.Count());
						Thread.Sleep(100);
					}
				}
				catch (Exception) {
					//ignore
				}
			}
			
			// Folders without PhotoBookPlusD.xml, and folders that failed, are left out of the
			// count.
			return count;
		}

		/// <summary>
		/// Both paths are made absolute and the base gets a trailing separator, so a sibling folder
		/// whose name merely starts the same way does not match.
		/// </summary>
		private static bool IsInsideDirectory(string baseDir, string path) {
			var basePath = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			// Example: base "C:\in\A.order" becomes "C:\in\A.order\";
			// "C:\in\A.order\..\B.order\x.jpg" resolves to "C:\in\B.order\x.jpg" and gives false.
			// The comparison ignores case.
			return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Writes a reduced copy "&lt;name&gt;&lt;postfix&gt;&lt;ext&gt;" next to each png or jpg
		/// in the folder.
		/// </summary>
		private void CreateReducedImages(string dir, string postfix, int maxSize) {
			// The file list is taken before any copy is written, because the copies go into the
			// same folder.
			var files = Directory.EnumerateFiles(dir).ToList();
			foreach (var file in files) {
				var extension = Path.GetExtension(file);
				if (extension.Equals(".png", StringComparison.OrdinalIgnoreCase) || extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase)) {
					var fileName = Path.GetFileNameWithoutExtension(file);
					// Files that already end with the postfix are skipped, so running it again
					// does not reduce its own copies.
					if (!fileName.EndsWith(postfix)) {
						var destinationPath = Path.Combine(Path.GetDirectoryName(file), fileName + postfix + extension);
						CreateReducedImage(file, destinationPath, maxSize);
					}
				}
			}
		}

		/// <summary>
		/// Writes an image whose longest side is limited to maxSize.
		/// </summary>
		private void CreateReducedImage(string sourcePath, string destinationPath, int maxSize) {
			LeadtoolsImagingUtils.PrepareImage(sourcePath, destinationPath, new ImageCorrection() {
				MaxSize = maxSize
			});
		}

		/// <summary>
		/// Matches a cached product by type (ignoring case), by duplex flag and by output channel;
		/// returns null when nothing matches.
		/// </summary>
		private Product GetBestProduct(XElement orderLine) {
			var prods = DiLandApp.Core.CachedProducts;
			var productInternalName = orderLine.GetAttributeValueOrDefault("Sys_Product_Name", string.Empty);
			var productType = orderLine.GetAttributeValueOrDefault("Sys_Product_Type", string.Empty);
			var formatName = orderLine.GetAttributeValueOrDefault("Sys_Product_OutputProfileChannelName", string.Empty);
			// Example: "20x30 Duplex" gives the format "20x30" and duplex true; "Duplex" is
			// removed case-sensitively, but duplex is detected regardless of case.
			var format = formatName.Replace("Duplex", string.Empty).Trim();
			var isDuplex = formatName.ToLower().Contains("duplex");

			// A product matches when its DefaultChannelName contains the format.
			var e = prods.Where(x => x.DiLandType.Equals(productType, StringComparison.OrdinalIgnoreCase) && x.IsDuplex == isDuplex && x.DefaultChannelName.Contains(format));
			// A single match is returned; with several, the internal name decides, and null is
			// returned if none of them has that name.
			if (e.Count() == 1) {
				return e.ElementAt(0);
			}
			else if (e.Count() > 1) {
				return e.FirstOrDefault(x => x.InternalName.Equals(productInternalName, StringComparison.OrdinalIgnoreCase));
			}

			return null;
		}

		/// <summary>
		/// Returns the photos whose FlexyImageRefId appears as a user image reference on any page
		/// of the composition.
		/// </summary>
		private IEnumerable<PhotoItem> GetPhotoItemByComposition(IEnumerable<PhotoItem> photos, CompositionOrderItem c) {
			var imageRefs = new HashSet<string>();
			foreach (var page in c.Composition.Pages) {
				var items = page.Items.OfType<FlexyImage>();
				if (items != null) {
					// Only UserImage references go into the set, and duplicates count once.
					foreach (var image in items.Where(x => x.ImageSource == FlexyImageSource.UserImage).Select(x => x.ImageRefId)) {
						imageRefs.Add(image);
					}
				}
			}

			// Compares the full reference strings.
			return photos.Where(x => imageRefs.Contains(x.FlexyImageRefId)).ToList();
		}

		/// <summary>
		/// Finds the index entry by OrderId, then reads Order.xml from that order's folder again on
		/// each call; returns null when the folder or the file is missing.
		/// </summary>
		private Order GetOrder(string orderId) {
			var orders = DiLandApp.Core.GetOrders();
			var o = orders.Object.FirstOrDefault(x => x.OrderId == orderId);
			var orderDir = DiLandRepository.Current.OrdersDirectory.GetChildDirectory(o.DirectoryName);
			if (orderDir.Exists) {
				var orderFile = orderDir.GetChildFile("Order.xml");
				if (orderFile.Exists) {
					var orderSettings = new StoredObject<Order>(orderFile.FullName);
					return orderSettings.Object;
				}
			}
			return null;
		}
    /// <summary>
    /// Scales a 96 DPI value to 300 DPI; for example, 10 gives 31.25, which becomes 31, and 96
    /// gives 300.
    /// </summary>
    private int WpfToPixel(int wpf) {
      return Convert.ToInt32((wpf / 96d) * 300);
    }

    /// <summary>
    /// Converts every field of the rectangle with the same scaling.
    /// </summary>
    private FlexyRect WpfToPixel(FlexyRect r) {
      return new FlexyRect(WpfToPixel(r.X), WpfToPixel(r.Y), WpfToPixel(r.Width), WpfToPixel(r.Height));
    }
		/// <summary>
		/// Rebuilds the grid rows from the orders index, using the localized yes/no texts for the
		/// processed column.
		/// </summary>
		private void Refresh() {
			var si = LocManager.GetString("S_Texts_Yes");
			var no = LocManager.GetString("S_Texts_No");
			var culture = CultureInfo.CurrentCulture;
			var list = DiLandApp.Core.GetOrders();
			// The rows are cleared before the index is read again, so rows that are no longer
			// valid do not stay behind.
			source.Clear();
			// let list of orders be in reverser order
			list.Object.Reverse();
			// Deleted entries, and orders whose folder or Order.xml is missing, produce no row.
			foreach (var item in list.Object.Where(x => !x.IsDeleted)) {
				var directory = DiLandRepository.Current.OrdersDirectory.GetChildDirectory(item.DirectoryName);
				if (directory.Exists) {
					var orderFile = directory.GetChildFile("Order.xml");
					if (orderFile.Exists) {
						var orderSettings = new StoredObject<Order>(orderFile.FullName);
						var order = orderSettings.Object;

						// Only selected photos are shown, and OrderDirectory is set so their files
						// resolve inside this order's folder.
						var photos = order.Photos.Where(x => x.IsSelected).ToList();
						foreach (var photo in photos) {
							photo.OrderDirectory = order.Directory;
						}

						// Each composition whose product has a parent gets its own row; that
						// parent's name is shown as the product, and the product's own name as the
						// format.
						foreach (var cItem in order.Compositions) {  
							var prod = DiLandApp.Core.GetProductById(cItem.ProductId);
							if (prod != null && prod.Parent != null) {
								// Photos with the same product id as the composition are taken
								// from the remaining photos so that they do not get a row of their
								// own.
								var composPhotos = photos.Where(x => x.ProductId == cItem.ProductId).ToList();
								source.Add(new Key(null) {
									DateTime = order.CreatedOn.ToShortDateString() + " " + order.CreatedOn.ToShortTimeString(),
									DirectoryName = order.DirectoryName,
									IsProcessed = order.IsProcessed ? si : no,
									IsDemo = order.IsDemo,
									IsImported = order.IsImported,
									OrderId = order.OrderId,
									OrderNumber = order.OrderNumber,
									Name = order.Name,
									ProductId = cItem.ProductId,
									Product = prod.Parent.Name,
									Format = prod.Name,
									CompositionId = cItem.CompositionOrderItemId,
									PaperType = cItem.PaperType,
									PaperTypeName = cItem.PaperType.ToString()
								});

								// Rimuovi le foto già visualizzati nel composition
								foreach (var p in composPhotos) {
									photos.Remove(p);
								}
							}
						}

						// Sottraiamo anche la stessa tipologia di foto per PaperType
						var paperTypes = Enum.GetValues(typeof(PaperType));
						// The remaining photos with a quantity above 0 are grouped by paper type
						// and product id, one row per group; groups whose product has no parent
						// produce no row.
						foreach (PaperType paperType in paperTypes) {
							var orderPhotos = photos.Where(x => x.PaperType == paperType && x.Quantity > 0);
							var prodIds = orderPhotos.Select(x => x.ProductId).Distinct();
							foreach (var productId in prodIds) {
								var prod = DiLandApp.Core.GetProductById(productId);
								if (prod != null && prod.Parent != null) {
									// The row's Photos are the photos of that product and paper
									// type with a quantity above 0.
									source.Add(new Key(photos.Where(x => x.ProductId == productId && x.PaperType == paperType && x.Quantity > 0)) {
										DateTime = order.CreatedOn.ToShortDateString() + " " + order.CreatedOn.ToShortTimeString(),
										DirectoryName = order.DirectoryName,
										IsProcessed = order.IsProcessed ? si : no,
										IsDemo = order.IsDemo,
										IsImported = order.IsImported,
										OrderId = order.OrderId,
										OrderNumber = order.OrderNumber,
										Name = order.Name,
										ProductId = productId,
										Product = prod.Parent.Name,
										Format = prod.Name,
										CompositionId = null,
										PaperType = paperType,
										PaperTypeName = paperType.ToString()
									});
								}
							}
						}
					}
				}
			}
			// The collection is bound on the UI thread after it has been filled.
			Application.Current.Dispatcher.InvokeAsync(() => g.ItemsSource = source);
		}
	}
}
