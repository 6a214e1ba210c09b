/*
 * Lets the user choose photos for an order and keeps that choice in the navigator's shared
 * OrderViewState. The constructor stores the accepted-count ranges and options. OnApplyTemplate
 * wires up the template's media items control. OnLoaded restores the layout, filter, sort and
 * earlier selection, then starts the photo loader. Selection, quantity and status events from the
 * control all lead to UpdateStatus, which refreshes the counters and the select-all toggle and may
 * suggest another product. Confirm checks the total against the effective range and writes the
 * selected and deselected photos back; OnApplyTemplate must run first, since mediaItemsControl is
 * used without null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Controls;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.LanrenexControls;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public class LanrenexSelectPhotosView : OrderViewBase, IConfirmable, ICancellable
	{
		/// <summary>
		/// Bindable values for the template. The two Allow flags default to true and are switched
		/// off in OnLoaded when exactly one photo is accepted; the count properties are rewritten
		/// on each UpdateStatus.
		/// </summary>
		public static readonly DependencyProperty AllowMultipleSelectionProperty =  DependencyProperty.Register("AllowMultipleSelection", typeof(bool), typeof(LanrenexSelectPhotosView), new UIPropertyMetadata(true));
		public static readonly DependencyProperty AllowShowFoldersProperty =  DependencyProperty.Register("AllowShowFolders", typeof(bool), typeof(LanrenexSelectPhotosView), new UIPropertyMetadata(true));
		/// <summary>
		/// Typed as Visibility rather than bool, so the template can bind it directly; OnLoaded
		/// makes it Visible unless the effective maximum is 1.
		/// </summary>
		public static readonly DependencyProperty HasMoreThanOnePhotoToSelectProperty =  DependencyProperty.Register("HasMoreThanOnePhotoToSelect", typeof(Visibility), typeof(LanrenexSelectPhotosView), new UIPropertyMetadata(Visibility.Collapsed));
		public static readonly DependencyProperty NumberOfSelectedPhotosProperty =  DependencyProperty.Register("NumberOfSelectedPhotos", typeof(int), typeof(LanrenexSelectPhotosView), new UIPropertyMetadata(0));
		public static readonly DependencyProperty NumberOfSelectedPhotosTextProperty =  DependencyProperty.Register("NumberOfSelectedPhotosText", typeof(string), typeof(LanrenexSelectPhotosView), new PropertyMetadata(""));
		public static readonly DependencyProperty TotalNumberOfPhotosProperty =  DependencyProperty.Register("TotalNumberOfPhotos", typeof(int), typeof(LanrenexSelectPhotosView), new UIPropertyMetadata(0));
		private readonly bool applySortByPosition;
		private readonly bool canChangeQuantity;
		private readonly MediaFilter defaultFilter;
		private readonly PhotoPreviewMode previewMode;
		private Border customerMonitorBorder;
		/// <summary>
		/// Starts as a NullCustomerMonitor and is replaced in OnLoaded only when the template
		/// supplies a customer monitor border.
		/// </summary>
		private ICustomerMonitor customerMonitor = new NullCustomerMonitor();
		/// <summary>
		/// Range checked by Confirm and used as the cap for select-first; it is replaced together
		/// with noOfPhotosToSelect when the user accepts a suggested product.
		/// </summary>
		private Range<int> effectiveNoOfPhotosToSelect;
		/// <summary>
		/// Toggle read by both select commands: true means the next press selects, false means it
		/// unselects. UpdateStatus sets it to false once every opened photo is selected.
		/// </summary>
		private bool hasToSelect = true;
		private MediaItemsControl mediaItemsControl;
		/// <summary>
		/// Only tested in OnLoaded for the exactly-one case, where both minimum and maximum are 1,
		/// which switches the control to single selection.
		/// </summary>
		private Range<int> noOfPhotosToSelect;
		private LanrenexButton selectAllButton;
		private LanrenexButton unselectAllButton;

		static LanrenexSelectPhotosView()
		{
			// Points the default style key at this class, so WPF applies the theme style whose
			// template supplies the PART_ elements looked up in OnApplyTemplate.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(LanrenexSelectPhotosView), new FrameworkPropertyMetadata(typeof(LanrenexSelectPhotosView)));
		}

		public LanrenexSelectPhotosView(PhotoPreviewMode previewMode, Range<int> noOfPhotosToSelect, Range<int> effectiveNoOfPhotosToSelect, bool canChangeQuantity = false, MediaFilter defaultFilter = null, bool applySortByPosition = false)
			: base(null)
		{
			this.effectiveNoOfPhotosToSelect = effectiveNoOfPhotosToSelect;
			this.noOfPhotosToSelect = noOfPhotosToSelect;
			this.defaultFilter = defaultFilter;
			this.applySortByPosition = applySortByPosition;
			this.previewMode = previewMode;
			this.canChangeQuantity = canChangeQuantity;

			// GlobalShowCopies is static, so this setting affects every PhotoItem, not only those
			// shown in this view.
			PhotoItem.GlobalShowCopies = false;
		}

		public bool AllowMultipleSelection
		{
			get { return (bool) GetValue(AllowMultipleSelectionProperty); }
			set { SetValue(AllowMultipleSelectionProperty, value); }
		}

		public bool AllowShowFolders
		{
			get { return (bool) GetValue(AllowShowFoldersProperty); }
			set { SetValue(AllowShowFoldersProperty, value); }
		}
		
		/// <summary>
		/// Plain property with no change notification; it is read once in OnApplyTemplate, so it
		/// must be set before the template is applied to take effect.
		/// </summary>
		public bool CanRotatePhotos { get; set; }

		public Visibility HasMoreThanOnePhotoToSelect
		{
			get { return (Visibility) GetValue(HasMoreThanOnePhotoToSelectProperty); }
			set { SetValue(HasMoreThanOnePhotoToSelectProperty, value); }
		}

		/// <summary>
		/// Computed on every read with no change notification, so a binding sees the current
		/// setting only when it is evaluated.
		/// </summary>
		public Visibility LoadMorePhotosVisibility
		{
			get
			{
				if (DiLandApp.Core.SystemSettings.IsKis)
				{
					return Visibility.Collapsed;
				}
				else
				{
					return Visibility.Visible;
				}
			}
		}

		public int NumberOfSelectedPhotos
		{
			get { return (int) GetValue(NumberOfSelectedPhotosProperty); }
			set { SetValue(NumberOfSelectedPhotosProperty, value); }
		}

		public string NumberOfSelectedPhotosText
		{
			get { return (string) GetValue(NumberOfSelectedPhotosTextProperty); }
			set { SetValue(NumberOfSelectedPhotosTextProperty, value); }
		}

		public int TotalNumberOfPhotos
		{
			get { return (int) GetValue(TotalNumberOfPhotosProperty); }
			set { SetValue(TotalNumberOfPhotosProperty, value); }
		}

		/// <summary>
		/// Always false for ServicePhotoPhotoBookProduct orders; otherwise follows
		/// ShowServicePhotoOutputProfile. A navigator must be found, since ViewState is read
		/// without a null check.
		/// </summary>
		private bool ShowSelectUnselectAll
		{
			get
			{
				ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
				if (viewNavigator.ViewState.Product is ServicePhotoPhotoBookProduct)
				{
					return false;
				}

				return DiLandApp.Core.SystemSettings.ShowServicePhotoOutputProfile;
			}
		}

		/// <summary>
		/// Returns true only when the view may close at once. Inside a subfolder it moves up one
		/// level and stays. With any selection it asks for confirmation and, on acceptance,
		/// navigates back itself; it returns false so the caller does not leave as well.
		/// </summary>
		public bool Cancel()
		{
			if (mediaItemsControl.CanGoToUpLevel())
			{
				mediaItemsControl.GoToUpLevel();
				return false;
			}

			ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

			// Counts selected items, not their box quantities.
			int photoCount = mediaItemsControl.SelectedItems.Count;
			if (photoCount > 0)
			{
				ViewUtils.ShowConfirmation(this, "S_Views_SelectPhotos_CancelViewConfirmation", () =>
        {
          viewNavigator.ActivatePreviousView();
        }
				);
				return false;
			}

			return true;
		}
		public bool Confirm()
		{
			ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
			Product product = viewNavigator.ViewState.Product;

			// Totals BoxQuantity over the selection, so two photos with quantities 3 and 2 count
			// as 5 against the range, not 2. The cast expects every selected item to be a
			// PhotoItem.
			int sum = mediaItemsControl.SelectedItems.Cast<PhotoItem>().Sum(x => x.BoxQuantity);

			string message = null;
			var effectiveRange = effectiveNoOfPhotosToSelect;

			// When photos are being added, any non-empty selection is accepted, because the range
			// widens to 1..int.MaxValue.
			if (ViewState.IsAddingPhotos)
			{
				effectiveRange = new Range<int>(1, int.MaxValue);
			}

			// The alert depends on the shape of the range. For 4..MaxValue with a sum of 2,
			// SelectMinPhotosAlert is formatted with 4. For 3..3 it is SelectNPhotosAlert with 3.
			// For 2..10 it is SelectRangeOfPhotosAlert with 2 and 10.
			if (!effectiveRange.Contains(sum))
			{
				if (effectiveRange.Maximum == int.MaxValue)
				{
					if (effectiveRange.Minimum == 1)
					{
						// The fixed branches pass the resource key itself, while the formatted
						// branches resolve text through LocManager first.
						message = "S_Views_SelectPhotos_SelectOneOrMorePhotosAlert";
					}
					else
					{
						message = LocManager.GetString("S_Views_SelectPhotos_SelectMinPhotosAlert", effectiveRange.Minimum);
					}
				}
				else if (effectiveRange.Minimum == effectiveRange.Maximum)
				{
					if (effectiveRange.Minimum == 1)
					{
						message = "S_Views_SelectPhotos_SelectOnePhotoAlert";
					}
					else
					{
						message = LocManager.GetString("S_Views_SelectPhotos_SelectNPhotosAlert", effectiveRange.Minimum);
					}
				}
				else
				{
					message = LocManager.GetString("S_Views_SelectPhotos_SelectRangeOfPhotosAlert", effectiveRange.Minimum, effectiveRange.Maximum);
				}
			}

			if (!String.IsNullOrEmpty(message))
			{
				ViewUtils.DisplayMessage(this, message);
				return false;
			}

			// Deselected photos are worked out before SelectedPhotos is overwritten: each photo in
			// the old SelectedPhotos that the control no longer has selected is recorded. Running
			// the two loops in the other order would leave DeselectedPhotos empty.
			viewNavigator.ViewState.DeselectedPhotos.Clear();
			foreach (PhotoItem item in viewNavigator.ViewState.SelectedPhotos)
			{
				if (!mediaItemsControl.SelectedItems.Contains(item))
				{
					viewNavigator.ViewState.DeselectedPhotos.Add(item);
				}
			}

			viewNavigator.ViewState.SelectedPhotos.Clear();
			foreach (PhotoItem item in mediaItemsControl.SelectedItems)
			{
				viewNavigator.ViewState.SelectedPhotos.Add(item);
			}

			// Restores full opacity on every loaded photo; OnLoaded dimmed them to 0.5.
			foreach (PhotoItem photo in viewNavigator.ViewState.PhotoLoader.Items.FilterByType<PhotoItem>())
			{
				photo.ProductOpacity = 1;
			}

			return true;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// This part is required. If it is missing, the cast yields null and the event
			// subscription below throws. The later parts are looked up with as, and OnLoaded
			// checks customerMonitorBorder and selectAllButton for null.
			mediaItemsControl = (MediaItemsControl)GetTemplateChild("PART_MediaItemsControl");
			mediaItemsControl.SelectionChanged += WhenMediaItemsSelectionChanged;
			mediaItemsControl.BoxQuantityChanged += WhenMediaItemsBoxQuantityChanged;
			mediaItemsControl.StatusChanged += WhenMediaItemsStatusChanged;
			// Quantity and rotation options are pushed to the control once, so they reflect the
			// values held when the template is applied.
			mediaItemsControl.CanChangeQuantity = canChangeQuantity;
			mediaItemsControl.CanRotate = CanRotatePhotos;
			

			customerMonitorBorder = GetTemplateChild("PART_CustomerMonitorBorder") as Border;
			selectAllButton = GetTemplateChild("PART_SelectAllButton") as LanrenexButton;
			unselectAllButton = GetTemplateChild("PART_UnselectAllButton") as LanrenexButton;
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();

			MediaItemsControl mic = mediaItemsControl;
			ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
			// Without a navigator it returns before the layout, filter, loader and selection are
			// set up.
			if (viewNavigator == null)
			{
				return;
			}

			// A grid saved by WhenMediaItemsStatusChanged on an earlier visit takes precedence,
			// with Rows > 0 marking it as saved. Otherwise the settings fill whichever dimension
			// is positive and the control calculates the other. With neither set, the columns are
			// the resource value minus one, so a resource of 5 gives 4 columns.
			if (viewNavigator.ViewState.SelectPhotosState.Rows > 0)
			{
				mic.Rows = viewNavigator.ViewState.SelectPhotosState.Rows;
				mic.Columns = viewNavigator.ViewState.SelectPhotosState.Columns;
			}
			else
			{
				var ds = DiLandApp.Core.Settings;
				if (ds.SelectPhotosColumns > 0 && ds.SelectPhotosRows > 0)
				{
					mic.Columns = ds.SelectPhotosColumns;
					mic.Rows = ds.SelectPhotosRows;
				}
				else if (ds.SelectPhotosColumns > 0)
				{
					mic.Columns = ds.SelectPhotosColumns;
					mic.AutoCalcRows();
				}
				else if (ds.SelectPhotosRows > 0)
				{
					mic.Rows = ds.SelectPhotosRows;
					mic.AutoCalcColumns();
				}
				else
				{
					mic.Columns = (int) FindResource("SelectPhotosColumns") - 1;
					mic.AutoCalcRows();
				}

				// When the select button doubles as a toggle (see UpdateStatus), the separate
				// unselect button is hidden. This happens only when no saved layout exists.
				if (ShowSelectUnselectAll)
				{
					unselectAllButton.Visibility = Visibility.Collapsed;
				}
			}

			// Dims every loaded photo to half opacity while this view is open; Confirm sets them
			// back to 1. When products are being added, each quantity is reset to 1.
			foreach (PhotoItem photo in viewNavigator.ViewState.PhotoLoader.Items.FilterByType<PhotoItem>())
			{
				photo.ProductOpacity = 0.5;
				photo.PreviewMode = previewMode;

				if (viewNavigator.ViewState.IsAddingProducts)
				{
					photo.BoxQuantity = 1;
				}
			}

			var isLoading = viewNavigator.ViewState.MediaGroup.IsLoading;

			// A filter passed to the constructor overrides the one saved from the last visit.
			var filter = defaultFilter ?? viewNavigator.ViewState.SelectPhotosState.CurrentFilter;

			if (filter == null)
			{
				if (!isLoading)
				{
					filter = new AllPhotosMediaFilter(viewNavigator.ViewState.PhotoLoader);
				}
				else
				{
					filter = viewNavigator.ViewState.CurrentFilter ?? viewNavigator.ViewState.PhotoLoader.Root;
				}
				filter = viewNavigator.ViewState.CurrentFilter ?? viewNavigator.ViewState.PhotoLoader.Root;
			}

			mic.ApplyFilter(filter);

			// applySortByPosition bypasses the configured strategy and sorts by each item's
			// Position.
			if (applySortByPosition)
			{
				mic.ApplySortByFunctions(true, false, x => x.Position);
			}
			else
			{
				PhotoSortingStrategy sortBy = DiLandApp.Core.Settings.PhotoSortingStrategy;
				switch (sortBy)
				{
					// Default hands sorting to the photo source; if there is no source, the order
					// is left as it is.
					case PhotoSortingStrategy.Default:
						if (viewNavigator.ViewState.PhotoSource != null)
						{
							viewNavigator.ViewState.PhotoSource.ApplySort(mic);
						}
						break;
					case PhotoSortingStrategy.Name:
						mic.ApplySortByFunctions(true, false);
						break;
					case PhotoSortingStrategy.NameDesc:
						mic.ApplySortByFunctions(false, false);
						break;
					case PhotoSortingStrategy.DateTaken:
						mic.ApplySortByFunctions(true, true, x => x.DateTaken);
						break;
					case PhotoSortingStrategy.DateTakenDesc:
						mic.ApplySortByFunctions(false, true, x => x.DateTaken);
						break;
				}
			}

			if (noOfPhotosToSelect.Minimum == 1 && noOfPhotosToSelect.Maximum == 1)
			{
				mic.SelectionMode = SelectionMode.Single;
				AllowMultipleSelection = false;
				AllowShowFolders = false;
			}

			// The loader is attached and started before the earlier selection is added back below.
			mic.Loader = viewNavigator.ViewState.PhotoLoader;
			mic.Loader.Start();

			// Photos picked in the zoom view take precedence and are used once, then cleared.
			// Otherwise the earlier selection is restored only if it fits the effective maximum;
			// with a maximum of 10 and 12 photos selected before, nothing is restored.
			if (viewNavigator.ViewState.ZoomSelectedPhotos.Count > 0)
			{
				foreach (PhotoItem photo in viewNavigator.ViewState.ZoomSelectedPhotos)
				{
					mic.SelectedItems.Add(photo);
				}
				viewNavigator.ViewState.ZoomSelectedPhotos.Clear();
			}
			else if (effectiveNoOfPhotosToSelect.Maximum >= viewNavigator.ViewState.SelectedPhotos.Count)
			{
				foreach (PhotoItem photo in viewNavigator.ViewState.SelectedPhotos)
				{
					mic.SelectedItems.Add(photo);
				}
			}

			// Clears the checked marks and per-group counts across all loaded items, then marks
			// only the current selection. Each parent group is collected once through Distinct and
			// refreshed at Render priority, after the current work.
			foreach (MediaItem item in viewNavigator.ViewState.PhotoLoader.Items)
			{
				item.Checked = false;
				var mediaGroup = item as MediaGroup;
				if (mediaGroup != null)
				{
					mediaGroup.NoOfSelectedItems = 0;
				}
			}

			var mediaGroups = new List<MediaGroup>();
			foreach (MediaItem item in mic.SelectedItems)
			{
				item.Checked = true;
				mediaGroups.Add(item.Parent);
			}
			foreach (var item in mediaGroups.Distinct())
			{
				item.HasToRefreshProps = true;
				Dispatcher.BeginInvoke(new Action(() => item.RefreshProps(true)), DispatcherPriority.Render);
			}

			// Scrolls the last selected photo into view, then clears it so this happens only once.
			mic.UpdateView(viewNavigator.ViewState.LastSelectedPhoto);
			viewNavigator.ViewState.LastSelectedPhoto = null;

			// With removable media, folder display follows the view state, which can override the
			// single-selection setting made above.
			if (viewNavigator.ViewState.RemovableMediaBehaviour != null)
			{
				AllowShowFolders = viewNavigator.ViewState.ShowFolders;
			}

			// Also sets TotalNumberOfPhotos, which the select-button check below reads.
			UpdateStatus();

			if (customerMonitorBorder != null)
			{
				customerMonitor = viewNavigator.ViewState.GetCustomerMonitor();
				customerMonitor.ShowElement(customerMonitorBorder);
			}

			HasMoreThanOnePhotoToSelect = effectiveNoOfPhotosToSelect.Maximum != 1 ? Visibility.Visible : Visibility.Collapsed;

			if (selectAllButton != null)
			{
				// When fewer photos are allowed than are opened, the help text says only the first
				// N will be selected; a maximum of 20 with 50 photos gives text for 20.
				if (effectiveNoOfPhotosToSelect.Maximum < TotalNumberOfPhotos)
				{
					selectAllButton.ButtonHelpText = LocManager.GetString("S_Lanrenex_SelectFirstPhotos", effectiveNoOfPhotosToSelect.Maximum);

					if (DiLandApp.Core.SystemSettings.IsKis)
					{
						selectAllButton.Visibility = Visibility.Collapsed;
					}
				}
			}

			// The selection that LoadMorePhotos saved before loading is added back here, then
			// cleared.
			foreach (PhotoItem photo in viewNavigator.ViewState.PreviousSessionPhotos)
			{
				mic.SelectedItems.Add(photo);
			}
			viewNavigator.ViewState.PreviousSessionPhotos.Clear();


			// Skipped for categories that hold only print products. Otherwise it selects up to the
			// effective maximum, either under the all-photos filter or under a folder filter whose
			// folder has no subfolders.
			if (DiLandApp.Core.SystemSettings.LanrenexAutomaticallySelectAllPhotos)
			{
				var hasToSelectAll = true;

				if (viewNavigator.ViewState.Product is ServicePhotoPhotoBookProduct)
				{
					hasToSelectAll = true;
				}
				if (viewNavigator.ViewState.Category != null && viewNavigator.ViewState.Category.ContainsOnlyPrintProducts)
				{
					hasToSelectAll = false;
				}

				if (hasToSelectAll)
				{
					if (mediaItemsControl.CurrentFilter is AllPhotosMediaFilter)
					{
						mediaItemsControl.SelectAllOrFirst(effectiveNoOfPhotosToSelect.Maximum);
					}
					else if (mediaItemsControl.CurrentFilter is MediaGroupMediaFilter)
					{
						var groupFilter = mediaItemsControl.CurrentFilter as MediaGroupMediaFilter;
						var mediaGroup = groupFilter.MediaGroup;
						if (!mediaGroup.Items.Any(x=>x is MediaGroup))
						{
							mediaItemsControl.SelectAllOrFirst(effectiveNoOfPhotosToSelect.Maximum);
						}
					}
				}
			}

			// If nothing is opened, a message is shown, and closing it returns to the previous
			// view.
			var openedItems = mic.GetOpenedItems<MediaItem>().ToList();
			if (openedItems.Count == 0)
			{
				ViewUtils.ShowMessage(this, "S_Views_SelectPhotos_NoItems", MessageBoxButton.OK, result => viewNavigator.ActivatePreviousView());
			}
		}

		/// <summary>
		/// SelectAll and SelectFirstOrAll both follow the hasToSelect toggle; UnselectAll and the
		/// zoom commands call the control directly.
		/// </summary>
		protected override void RegisterCommands(CommandRegistry r)
		{
			base.RegisterCommands(r);

			r.Register("SelectAll", SelectAll);
			r.Register("UnselectAll", () => mediaItemsControl.UnselectAll());
			r.Register("SelectFirstOrAll", SelectAllOrFirst);
			r.Register("LoadMorePhotos", LoadMorePhotos);
			r.Register("ZoomIn", () => mediaItemsControl.AutoZoomIn());
			r.Register("ZoomOut", () => mediaItemsControl.AutoZoomOut());
		}

		/// <summary>
		/// Saves the current selection into PreviousSessionPhotos, which OnLoaded restores, then
		/// starts the load-more task. With nothing selected, the previously saved list is left
		/// unchanged.
		/// </summary>
		private void LoadMorePhotos()
		{
			var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
			if (viewNavigator != null)
			{
				var selectedItems = mediaItemsControl.SelectedItems.Cast<PhotoItem>().ToList();
				if (selectedItems.Count > 0)
				{
					viewNavigator.ViewState.PreviousSessionPhotos.Clear();
					foreach (PhotoItem s in selectedItems)
					{
						viewNavigator.ViewState.PreviousSessionPhotos.Add(s);
					}
				}
				viewNavigator.StartTask(new LoadMorePhotosViewTask(), false, true);
			}
		}

		private void SelectAll()
		{
			if (hasToSelect)
			{
				mediaItemsControl.SelectAll();
			}
			else
			{
				mediaItemsControl.UnselectAll();
			}
		}

		/// <summary>
		/// Like SelectAll, but caps the selection at the effective maximum.
		/// </summary>
		private void SelectAllOrFirst()
		{
			if (hasToSelect)
			{
				mediaItemsControl.SelectAllOrFirst(effectiveNoOfPhotosToSelect.Maximum);
			}
			else
			{
				mediaItemsControl.UnselectAll();
			}
		}

		/// <summary>
		/// Runs after every selection, quantity or status change, and on load.
		/// </summary>
		private void UpdateStatus()
		{
			ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
			if (viewNavigator != null)
			{
				int photoCount = mediaItemsControl.SelectedItems.Count;

				string message = viewNavigator.ViewState.LocManager.GetString("S_Views_SelectPhotos_NoOfSelectedImages", photoCount);
				this.FindAncestor<IOrderView>().UpdateStatus(GetImageHelper.GetImage("Media", "NoOfSelectedImages.png", false), message);

				TotalNumberOfPhotos = mediaItemsControl.GetOpenedItems<PhotoItem>().ToList().Count;

				// With no product, or one that is not a composition, the view counts prints, so
				// the number is the sum of box quantities. For compositions it counts selected
				// images. Two photos with quantity 3 each show 6 prints, or 2 images.
				if (viewNavigator.ViewState.Product == null || !viewNavigator.ViewState.Product.IsComposition)
				{
					NumberOfSelectedPhotosText = viewNavigator.ViewState.LocManager.GetString("S_Lanrenex_TotalNoOfPrints");
					NumberOfSelectedPhotos = mediaItemsControl.SelectedItems.Cast<PhotoItem>().Sum(x => x.BoxQuantity);
				}
				else
				{
					NumberOfSelectedPhotosText = viewNavigator.ViewState.LocManager.GetString("S_Lanrenex_NoOfSelectedImages");
					NumberOfSelectedPhotos = mediaItemsControl.SelectedItems.Count;
				}

				// Runs on every status update, so a suggestion can appear after any change in the
				// selected count.
				VerifySuggestedProduct();

				if (ShowSelectUnselectAll)
				{
					// When every opened photo is selected, the button becomes an unselect button
					// and hasToSelect turns false; any other count sets it back to select.
					if (photoCount == TotalNumberOfPhotos)
					{
						selectAllButton.ButtonHelpText = viewNavigator.ViewState.LocManager.GetString("S_Lanrenex_UnselectAll");
						selectAllButton.ButtonImage = "DeselectAll";
						hasToSelect = false;
					}
					else
					{
						selectAllButton.ButtonHelpText = viewNavigator.ViewState.LocManager.GetString("S_Lanrenex_SelectOrUnselectAll");
						selectAllButton.ButtonImage = "SelectAll";
						hasToSelect = true;
					}
				}
			}
		}

		/// <summary>
		/// Asks the current product for a better match based on the number of selected items, not
		/// their quantities.
		/// </summary>
		private void VerifySuggestedProduct()
		{
			ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
			if (viewNavigator != null)
			{
				int photoCount = mediaItemsControl.SelectedItems.Count;
				var product = viewNavigator.ViewState.Product;
				if (product != null)
				{
					Product newProduct = product.SuggestProductByNumberOfSelectedPhotos(photoCount);

					if (newProduct != null)
					{
						string message = viewNavigator.ViewState.LocManager.GetString("S_Views_SelectPhotos_SuggestedProduct", newProduct.Name);
						// Yes switches the product and both ranges, so later checks use the new
						// effective range. No reselects every item except the last one selected,
						// which raises SelectionChanged and runs UpdateStatus again.
						ViewUtils.ShowMessage(this, message, MessageBoxButton.YesNo, result =>
																																					{
																																						var r = (MessageBoxResult) result;
																																						if (r == MessageBoxResult.Yes)
																																						{
																																							viewNavigator.ViewState.Product = newProduct;
																																							noOfPhotosToSelect = newProduct.GetRangeOfAcceptedPhotos(null);
																																							effectiveNoOfPhotosToSelect = newProduct.GetEffectiveRangeOfAcceptedPhotos();
																																						}
																																						else
																																						{
																																							var selItems = mediaItemsControl.SelectedItems.ToList();
																																							selItems.Remove(mediaItemsControl.SelectedItems.Last());
																																							mediaItemsControl.UnselectAll();
																																							mediaItemsControl.SelectItems(selItems.ToList());
																																						}
																																					});
					}
				}
			}
		}

		/// <summary>
		/// A quantity change alters the print total, so the status is recomputed.
		/// </summary>
		private void WhenMediaItemsBoxQuantityChanged(object sender, EventArgs e)
		{
			UpdateStatus();
		}

		private void WhenMediaItemsSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateStatus();
		}

		/// <summary>
		/// Saves the grid size, filter, scroll offset and current item into SelectPhotosState so
		/// OnLoaded can restore them on the next visit. The filter is saved only when no
		/// constructor filter overrides it.
		/// </summary>
		private void WhenMediaItemsStatusChanged(object sender, EventArgs e)
		{
			ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
			viewNavigator.ViewState.SelectPhotosState.Columns = mediaItemsControl.Columns;
			viewNavigator.ViewState.SelectPhotosState.Rows = mediaItemsControl.Rows;
			if (defaultFilter == null)
			{
				viewNavigator.ViewState.SelectPhotosState.CurrentFilter = mediaItemsControl.CurrentFilter;
			}
			viewNavigator.ViewState.SelectPhotosState.HorizontalOffset = mediaItemsControl.HorizontalOffset;
			viewNavigator.ViewState.SelectPhotosState.CurrentItem = mediaItemsControl.SelectedItem;
			UpdateStatus();
		}
	}
}
