/*
 * Lets the user pick photos for the current order, with mic showing the photo loader's items. When
 * the control loads, WhenLoaded sets grid size, filter, sort order and checked marks from the
 * navigator's view state, the settings and XAML resources, and restores earlier selections.
 * WhenMediaItemsStatusChanged writes layout and filter back into SelectPhotosState so a later load
 * can reuse them. Confirm checks the selected copy count against the allowed range, then copies
 * mic's selection into ViewState.SelectedPhotos and DeselectedPhotos. Cancel leaves a folder
 * level, or asks before a selection is discarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Controls;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp;
using System.Windows.Threading;
using ValnoRa.Base.WindowsApp.Navigation;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Interaction logic for SelectPhotosView.xaml
    /// </summary>
    public partial class SelectPhotosView : UserControl, IConfirmable, ICancellable
    {
        /// <summary>
        /// Starts as a NullCustomerMonitor so the field holds an object before WhenLoaded swaps in
        /// the one from the view state.
        /// </summary>
        private ICustomerMonitor customerMonitor = new NullCustomerMonitor();
        private readonly bool applySortByPosition;
        private readonly MediaFilter defaultFilter;
        /// <summary>
        /// Allowed total of selected copies; WhenLoaded also uses it to choose single selection and
        /// to decide whether an earlier selection fits.
        /// </summary>
        private readonly Range<int> noOfPhotosToSelect;
        private readonly PhotoPreviewMode previewMode;
        /// <summary>
        /// Set only once a navigator is found, so a Loaded event that finds none lets a later one
        /// retry, while Loaded events after a successful setup change nothing.
        /// </summary>
        private bool loaded;

        /// <summary>
        /// Stores what WhenLoaded and Confirm read later and hooks mic's events; previewMode is
        /// applied to the photos only when the view loads.
        /// </summary>
        public SelectPhotosView(PhotoPreviewMode previewMode, Range<int> noOfPhotosToSelect, 
            bool canChangeQuantity = false, MediaFilter defaultFilter = null, bool applySortByPosition = false)
        {
            
            InitializeComponent();
            this.noOfPhotosToSelect = noOfPhotosToSelect;
            this.defaultFilter = defaultFilter;
            this.applySortByPosition = applySortByPosition;
            this.Loaded += WhenLoaded;
            this.Unloaded += SelectPhotosView_Unloaded;
            mic.SelectionChanged += WhenMediaItemsSelectionChanged;
            mic.StatusChanged += WhenMediaItemsStatusChanged;
            this.previewMode = previewMode;
            mic.CanChangeQuantity = canChangeQuantity;
            // A static setting, so it affects every PhotoItem, not just the ones shown here.
            PhotoItem.GlobalShowCopies = false;
        }

        public bool CanRotatePhotos
        {
            get
            {
                return mic.CanRotate;
            }
            set
            {
                mic.CanRotate = value;
            }
        }

        /// <summary>
        /// Returns true only when there is no folder level to leave and nothing is selected,
        /// counting selected items rather than copies. With a selection it returns false and shows
        /// a confirmation whose callback calls ActivatePreviousView, so leaving waits for the
        /// user's answer.
        /// </summary>
        public bool Cancel()
        {
            if (mic.CanGoToUpLevel())
            {
                mic.GoToUpLevel();
                return false;
            }
            var navigator = this.GetViewNavigator();
            int selectedPhotosCount = mic.SelectedItems.Count;
            if (selectedPhotosCount > 0)
            {
                this.ShowConfirmation("S_Views_SelectPhotos_CancelViewConfirmation", () =>
                    navigator.ActivatePreviousView());
                return false;
            }
            return true;
        }

        /// <summary>
        /// On failed checks it shows a message and returns false; otherwise it commits mic's
        /// selection to the view state and returns true.
        /// </summary>
        public bool Confirm()
        {
            var navigator = this.GetViewNavigator();
            var settings = DiLandApp.Core.Settings;
            var product = navigator.ViewState.Product;
            // Counts copies, not photos: two selected photos with BoxQuantity 1 and 3 give 4.
            var selectedPhotosCount = mic.SelectedItems.Cast<PhotoItem>().Sum(x => x.BoxQuantity);
            string errorMessage = null;
            var effectiveNoOfPhotosToSelect = noOfPhotosToSelect;
            // While photos are being added, the configured range is replaced, so any count of one
            // or more passes.
            if (navigator.ViewState.IsAddingPhotos)
            {
                effectiveNoOfPhotosToSelect = new Range<int>(1, int.MaxValue);
            }
            // For example, range 1..MaxValue with 0 selected gives the bare one-or-more key; 2..2
            // with 3 selected formats the N-photos text with 2; 2..5 with 6 selected formats the
            // range text with 2 and 5. Some branches store a key, others a string already
            // formatted by LocManager.
            if (!effectiveNoOfPhotosToSelect.Contains(selectedPhotosCount))
            {
                if (effectiveNoOfPhotosToSelect.Maximum == int.MaxValue)
                {
                    if (effectiveNoOfPhotosToSelect.Minimum == 1)
                    {
                        errorMessage = "S_Views_SelectPhotos_SelectOneOrMorePhotosAlert";
                    }
                    else
                    {
                        errorMessage = LocManager.GetString(
                            "S_Views_SelectPhotos_SelectMinPhotosAlert", effectiveNoOfPhotosToSelect.Minimum);
                    }
                }
                else if (effectiveNoOfPhotosToSelect.Minimum == effectiveNoOfPhotosToSelect.Maximum)
                {
                    if (effectiveNoOfPhotosToSelect.Minimum == 1)
                    {
                        errorMessage = "S_Views_SelectPhotos_SelectOnePhotoAlert";
                    }
                    else
                    {
                        errorMessage = LocManager.GetString(
                            "S_Views_SelectPhotos_SelectNPhotosAlert", effectiveNoOfPhotosToSelect.Minimum);
                    }
                }
                else
                {
                    errorMessage = LocManager.GetString("S_Views_SelectPhotos_SelectRangeOfPhotosAlert",
                        effectiveNoOfPhotosToSelect.Minimum, effectiveNoOfPhotosToSelect.Maximum);
                }
            }
            // The event-mode copy limits are checked only when the range check passed, so at most
            // one message is shown.
            if (errorMessage.IsNullOrEmpty() && settings.KioskMode == KioskMode.Event)
            {
                var totalQuantity = mic.SelectedItems.Cast<PhotoItem>().Sum(x => x.BoxQuantity);
                errorMessage = navigator.ViewState.GetCopiesMessage(
                    totalQuantity, settings.EventModeMinQuantityPerProduct, settings.EventModeMaxQuantityPerProduct);
            }
            if (!string.IsNullOrEmpty(errorMessage))
            {
                this.ShowMessage(errorMessage);
                return false;
            }
            // DeselectedPhotos is filled from the old SelectedPhotos before that list is cleared;
            // the other order would leave it empty. A photo counts as deselected when it was
            // selected before but is not in mic's selection now.
            navigator.ViewState.DeselectedPhotos.Clear();
            foreach (PhotoItem photoItem in navigator.ViewState.SelectedPhotos)
            {
                if (!mic.SelectedItems.Contains(photoItem))
                {
                    navigator.ViewState.DeselectedPhotos.Add(photoItem);
                }
            }
            navigator.ViewState.SelectedPhotos.Clear();
            foreach (PhotoItem photoItem in mic.SelectedItems)
            {
                navigator.ViewState.SelectedPhotos.Add(photoItem);
            }
            // Cleanup total opacity of all photos
            foreach (var photoItem in navigator.ViewState.PhotoLoader.Items.FilterByType<PhotoItem>())
            {
                // Undoes the 0.5 opacity that WhenLoaded set on every photo.
                photoItem.ProductOpacity = 1.0;
            }
            // WhenLoaded sets this back to false, so it stays true from a successful confirm until
            // the view next loads.
            navigator.ViewState.PhotoLoader.OnlySelectedPhotos = true;
            return true;
        }

        /// <summary>
        /// Reloads the media group's items and refreshes mic; the loaded flag keeps WhenLoaded's
        /// setup from running again if the control reloads.
        /// </summary>
        public void ReloadPhotos()
        {
            var navigator = this.GetViewNavigator();
            navigator.ViewState.MediaGroup.ReloadItems();
            mic.UpdateView();
        }

        private bool HasToCheckPhotos()
        {
            var navigator = this.GetViewNavigator();
            return !navigator.ViewState.IsAddingProducts;
        }


        private void SelectPhotosView_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the number of selected items, not copies, in the status area of the ancestor
        /// IOrderView, and does nothing while no navigator is reachable.
        /// </summary>
        private void UpdateStatus()
        {
            var navigator = this.GetViewNavigator();
            if (navigator != null)
            {
                int noOfSelectedImages = mic.SelectedItems.Count;
                string text = navigator.ViewState.LocManager.GetString(
                    "S_Views_SelectPhotos_NoOfSelectedImages", noOfSelectedImages);
                this.FindAncestor<IOrderView>().UpdateStatus(
                    GetImageHelper.GetImage("Metro", "NoOfSelectedImages.png", false), text);
            }
        }
        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            if (loaded)
            {
                return;
            }
            var navigator = this.GetViewNavigator();
            if (navigator == null)
            {
                return;
            }
            loaded = true;
            if (navigator.ViewState.PhotoSource != null &&
                navigator.ViewState.PhotoSource.SupportsReloadPhotos)
            {
                photoToolbar.AllowReloadPhotos = true;
            }
            // Cleared so the loader offers all photos while selecting; Confirm sets it back to
            // true.
            navigator.ViewState.PhotoLoader.OnlySelectedPhotos = false;
            if (DiLandApp.Core.SupportsOrderWithMoreThanOneProduct)
            {
                if (DiLandApp.Core.SystemSettings.IsQualanex ||
                    DiLandApp.Core.Settings.CanAddMoreProductsInPhotoSelection)
                {
                    // Enabled only when multi-product orders are supported, one of the two checked
                    // settings allows it, a product is already chosen and the selection mode is
                    // CanAddMorePhotosToOrder.
                    mic.CanAddMoreProducts = navigator.ViewState.Product != null &&
                                DiLandApp.Core.Settings.PrintProductSelectionMode == 
                                PrintProductSelectionMode.CanAddMorePhotosToOrder;
                }
            }
            // A layout saved by WhenMediaItemsStatusChanged wins; otherwise settings decide, where
            // 0 or less means unset. For example Columns 4 and Rows 0 give four columns with rows
            // computed by mic; both unset falls back to the XAML resources.
            if (navigator.ViewState.SelectPhotosState.Rows > 0)
            {
                mic.Rows = navigator.ViewState.SelectPhotosState.Rows;
                mic.Columns = navigator.ViewState.SelectPhotosState.Columns;
            }
            else
            {
                var settings = DiLandApp.Core.Settings;
                if (settings.SelectPhotosColumns > 0 && settings.SelectPhotosRows > 0)
                {
                    mic.Columns = settings.SelectPhotosColumns;
                    mic.Rows = settings.SelectPhotosRows;
                }
                else if (settings.SelectPhotosColumns > 0)
                {
                    mic.Columns = settings.SelectPhotosColumns;
                    mic.AutoCalcRows();
                }
                else if (settings.SelectPhotosRows > 0)
                {
                    mic.Rows = settings.SelectPhotosRows;
                    mic.AutoCalcColumns();
                }
                else
                {
                    mic.Columns = (int)FindResource("SelectPhotosColumns");
                    mic.Rows = (int)FindResource("SelectPhotosRows");
                }
            }
            foreach (PhotoItem photoItem in 
                navigator.ViewState.PhotoLoader.Items.FilterByType<PhotoItem>())
            {
                // Every photo starts at 0.5 opacity here, which Confirm resets to 1.0; when adding
                // products each box quantity is reset to 1, dropping earlier copy counts.
                photoItem.ProductOpacity = 0.5;
                photoItem.PreviewMode = previewMode;
                if (navigator.ViewState.IsAddingProducts)
                {
                    photoItem.BoxQuantity = 1;
                }
            }
            bool hasToScan = navigator.ViewState.MediaGroup.IsLoading;
            // A fixed defaultFilter overrides the filter saved in SelectPhotosState; when neither
            // exists, the view state's current filter or the loader root is used.
            MediaFilter filter = defaultFilter ?? navigator.ViewState.SelectPhotosState.CurrentFilter;
            if (filter == null)
            {
                filter = !hasToScan ? 
                    new AllPhotosMediaFilter(navigator.ViewState.PhotoLoader) : 
                    navigator.ViewState.CurrentFilter ??navigator.ViewState.PhotoLoader.Root;
                filter = navigator.ViewState.CurrentFilter ?? navigator.ViewState.PhotoLoader.Root;
            }
            mic.ApplyFilter(filter);
            // Sorting by Position overrides the configured strategy. Among the strategies, the
            // first argument is what separates ascending from descending. Default hands sorting to
            // the photo source and does nothing without one.
            if (applySortByPosition)
            {
                mic.ApplySortByFunctions(true, false, p => p.Position);
            }
            else
            {
                switch (DiLandApp.Core.Settings.PhotoSortingStrategy)
                {
                    case PhotoSortingStrategy.Default:
                        if (navigator.ViewState.PhotoSource != null)
                        {
                            navigator.ViewState.PhotoSource.ApplySort(mic);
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
            // With exactly one photo allowed, mic switches to single selection and the toolbar
            // disallows multi-selection and folders; folder visibility is set again below when
            // RemovableMediaBehaviour exists.
            if (noOfPhotosToSelect.Minimum == 1 && noOfPhotosToSelect.Maximum == 1)
            {
                mic.SelectionMode = SelectionMode.Single;
                photoToolbar.AllowSelection = false;
                photoToolbar.AllowShowFolders = false;
            }
            mic.Loader = navigator.ViewState.PhotoLoader;
            // Photos chosen from zoom take priority and are consumed once. Otherwise the earlier
            // selection is restored only if it fits the maximum: with Maximum 1 and two photos
            // selected before, nothing is restored.
            if (navigator.ViewState.ZoomSelectedPhotos.Count > 0)
            {
                foreach (PhotoItem photoItem in navigator.ViewState.ZoomSelectedPhotos)
                {
                    mic.SelectedItems.Add(photoItem);
                }
                navigator.ViewState.ZoomSelectedPhotos.Clear();
            }
            else if (noOfPhotosToSelect.Maximum >= navigator.ViewState.SelectedPhotos.Count)
            {
                foreach (PhotoItem photoItem in navigator.ViewState.SelectedPhotos)
                {
                    mic.SelectedItems.Add(photoItem);
                }
            }
            // All checked marks and group counters are cleared first and then only the selected
            // items are marked, so marks left from an earlier visit do not remain.
            foreach (var mediaItem in navigator.ViewState.PhotoLoader.Items)
            {
                mediaItem.Checked = false;
                var mediaGroup = mediaItem as MediaGroup;
                if (mediaGroup != null)
                {
                    mediaGroup.NoOfSelectedItems = 0;
                }
            }
            var groups = new List<MediaGroup>();
            foreach (var mediaItem in mic.SelectedItems)
            {
                mediaItem.Checked = true;
                groups.Add(mediaItem.Parent);
            }
            // Distinct makes each parent group refresh once however many of its photos are
            // selected; RefreshProps is queued on the dispatcher at Render priority instead of
            // running now.
            foreach (var photoSetGroup in groups.Distinct())
            {
                photoSetGroup.HasToRefreshProps = true;
                var item = photoSetGroup;
                Dispatcher.BeginInvoke(
                    new Action(
                        delegate
                        {
                            item.RefreshProps(true);
                        }), DispatcherPriority.Render);
            }
            // LastSelectedPhoto is handed to mic once and then cleared, so it applies to this load
            // only.
            mic.UpdateView(navigator.ViewState.LastSelectedPhoto);
            navigator.ViewState.LastSelectedPhoto = null;
            if (navigator.ViewState.RemovableMediaBehaviour != null)
            {
                photoToolbar.AllowShowFolders = navigator.ViewState.ShowFolders;
            }
            UpdateStatus();
            // Replaces the NullCustomerMonitor set at construction and shows borderc through it.
            customerMonitor = navigator.ViewState.GetCustomerMonitor();
            customerMonitor.ShowElement(borderc);
            // Applies only when no selection was restored, the photo source's type is exactly one
            // of the four checked, and there is no product or it is a PrintProduct.
            if (mic.SelectedItems.Count == 0 && navigator.ViewState.PhotoSource != null)
            {
                if (navigator.ViewState.PhotoSource.IsExactInstanceOf(typeof(BluetoothPhotoSource)) ||
                    navigator.ViewState.PhotoSource.IsExactInstanceOf(typeof(WiFiPhotoSource)) || 
                    navigator.ViewState.PhotoSource.IsExactInstanceOf(typeof(KioskConnectAppPhotoSource)) ||
                    navigator.ViewState.PhotoSource.IsExactInstanceOf(typeof(OnlineFileTransferPhotoSource)))
                {
                    if (navigator.ViewState.Product == null || 
                        navigator.ViewState.Product is PrintProduct)
                    {
                        // Selects all photos by default. This has no effect when
                        // the current view is reloaded by ReloadPhotos.
                        mic.SelectAll();
                    }
                }
            }
        }

        private void WhenMediaItemsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateStatus();
        }

        /// <summary>
        /// Saves grid size, offset and current item into SelectPhotosState on each status change;
        /// WhenLoaded reads back rows, columns and filter. The filter is saved only without a
        /// defaultFilter, so a fixed filter never overwrites the user's saved one.
        /// </summary>
        private void WhenMediaItemsStatusChanged(object sender, EventArgs e)
        {
            var navigator = this.GetViewNavigator();
            navigator.ViewState.SelectPhotosState.Columns = mic.Columns;
            navigator.ViewState.SelectPhotosState.Rows = mic.Rows;
            if (defaultFilter == null)
            {
                navigator.ViewState.SelectPhotosState.CurrentFilter = mic.CurrentFilter;
            }
            navigator.ViewState.SelectPhotosState.HorizontalOffset = mic.HorizontalOffset;
            navigator.ViewState.SelectPhotosState.CurrentItem = mic.SelectedItem;
        }
    }
}
