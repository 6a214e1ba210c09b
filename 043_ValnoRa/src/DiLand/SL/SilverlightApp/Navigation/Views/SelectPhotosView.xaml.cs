/*
 * Photo selection page where a ListBox named lb lists the view state's photos. The user picks
 * photos, sets quantities per photo, resizes the thumbnails and re-sorts the list. On load it
 * hooks each photo's PropertyChanged, preselects photos already held in the view state by matching
 * OriginalClonedImageId, and queues all photos on the view state's loader; on unload it unhooks
 * them and clears the items source. ConfirmView checks the count of selected error-free photos
 * against the product's rules, replaces the view state's SelectedPhotos with clones and records
 * which of the initial selections were dropped. Selection changes and Quantity changes both pass
 * through UpdatePhotoProperties, so quantity and selection stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ValnoRa.Base.SL.SilverlightApp.Navigation;
using ValnoRa.Base.Workers;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using System.ComponentModel;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
    public partial class SelectPhotosView : UserControl
    {
        /// <summary>
        /// Holds the view state's own SelectedPhotos entries, not the listed items, that matched a
        /// listed photo on load. ConfirmView subtracts the new selection from this list to build
        /// UnselectedPhotos.
        /// </summary>
        List<PhotoItem> initialSelectedPhotos = new List<PhotoItem>();
        /// <summary>
        /// The last mode chosen through SortPhotos; ConfirmView reuses it when the view state is
        /// sorted.
        /// </summary>
        SortMode sortMode;

        public SelectPhotosView()
        {
            InitializeComponent();
            Loaded += WhenLoaded;
            Unloaded += WhenUnloaded;
            // The view is its own DataContext, so bindings can reach its properties such as
            // ItemHeight and ItemWidth.
            DataContext = this;

            // Starts at 300, overriding the 100 default in the metadata. Both sizes always step
            // together by 50, so the items stay square.
            ItemHeight = 300;
            ItemWidth = 300;

            lb.SelectionChanged += WhenSelectionChanged;
        }

        public double ItemHeight
        {
            get { return (double)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        public double ItemWidth
        {
            get { return (double)GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }
        public static readonly DependencyProperty ItemHeightProperty =
            DependencyProperty.Register("ItemHeight", typeof(double), typeof(SelectPhotosView), new PropertyMetadata(100.0));
        public static readonly DependencyProperty ItemWidthProperty =
            DependencyProperty.Register("ItemWidth", typeof(double), typeof(SelectPhotosView), new PropertyMetadata(100.0));

        /// <summary>
        /// Invoked when the confirm button is clicked in order to validate the SelectPhotos view
        /// </summary>
        public bool ConfirmView()
        {
            var navigator = ViewUtils.GetNavigator(this);
            var product = navigator.ViewState.SelectedProduct;

            // Photos flagged Error neither count toward the quantity nor get copied. The query is
            // deferred, so it is enumerated again by Count and by the copy loop.
            var selectedPhotos = lb.SelectedItems.OfType<PhotoItem>().Where(pi => !pi.Error);
            int quantity = selectedPhotos.Count();

            // A composition product needs a count inside its inclusive range; with a range of 10
            // to 20, for example, 9 or 21 photos are refused. Any other product, or no product,
            // only needs at least one photo.
            if (product != null && product.IsComposition)
            {
                var rangeOfPhotos = product.GetRangeOfRequiredPhotos();
                if (quantity < rangeOfPhotos.Minimum || quantity > rangeOfPhotos.Maximum)
                {
                    string message = ValnoRa.Base.Lang.LocManager.GetString("S_Views_SelectPhotos_SelectRangeOfPhotosAlert", rangeOfPhotos.Minimum, rangeOfPhotos.Maximum);
                    MessageBox.Show(message);

                    return false;
                }
            }
            else if (quantity <= 0)
            {
                MessageBox.Show(ValnoRa.Base.Lang.LocManager.GetString("S_Views_SelectPhotos_SelectOneOrMorePhotosAlert"));

                return false;
            }

            // SelectedPhotos receives clones stamped with the current session id, not the listed
            // PhotoItem instances.
            navigator.ViewState.SelectedPhotos.Clear();
            foreach (PhotoItem photo in selectedPhotos)
            {
                PhotoItem clone = photo.Clone();
                clone.SessionId = navigator.ViewState.SessionId;
                navigator.ViewState.SelectedPhotos.Add(clone);
            }

            // Except uses PhotoItem's default equality to match the initial entries against the
            // new clones.
            var unselectedPhotos = initialSelectedPhotos.Except(navigator.ViewState.SelectedPhotos);

            navigator.ViewState.UnselectedPhotos.Clear();
            navigator.ViewState.UnselectedPhotos.AddRange(unselectedPhotos);

            if (navigator.ViewState.Sorted)
            {
                navigator.ViewState.SortPhotos(sortMode);
            }

            return true;
        }

        public void DecrementPhotoSize()
        {
            // Shrinks in 50-pixel steps only while the height is above 200: 300 → 250 → 200, and
            // then stops.
            if(ItemHeight > 200)
            {
                ItemHeight -= 50;
                ItemWidth -= 50;
            }
        }

        public void IncrementPhotoSize()
        {
            // The check comes before the step, so the final size can pass 1.5 × ThumbMaxSize by
            // less than 50.
            if (ItemHeight < PhotoItem.ThumbMaxSize * 1.5)
            {
                ItemHeight += 50;
                ItemWidth += 50;
            }
        }

        public void SelectAll()
        {
            lb.SelectAll();
        }

        public void SelectNone()
        {
            // Clearing raises SelectionChanged, whose handler collapses the quantity control of
            // each removed photo.
            lb.SelectedItems.Clear();
        }

        /// <summary>
        /// Open or close the popup listing the sort modes
        /// </summary>
        public void ToggleSortModes()
        {
            // place the popup just below the Button
            GeneralTransform ts = btSortPhotos.TransformToVisual(MainPanel);
            // Maps the button's top-left corner into MainPanel coordinates, so the popup opens 6
            // pixels below the button's bottom edge, left-aligned with it.
            Point p = ts.Transform(new Point(0, 0));
            
            ppSortPhotos.VerticalOffset =  p.Y + btSortPhotos.ActualHeight + 6;
            ppSortPhotos.HorizontalOffset = p.X;

            ppSortPhotos.IsOpen = !ppSortPhotos.IsOpen;
        }

        public void SortByName(object sender, RoutedEventArgs e)
        {
            SortPhotos(SortMode.ByNameAsc);
        }

        public void SortByNameDesc(object sender, RoutedEventArgs e)
        {
            SortPhotos(SortMode.ByNameDesc);
        }

        public void SortByDateTaken(object sender, RoutedEventArgs e)
        {
            SortPhotos(SortMode.ByDateAsc);
        }

        public void SortByDateTakenDesc(object sender, RoutedEventArgs e)
        {
            SortPhotos(SortMode.ByDateDesc);
        }

        protected void SortPhotos(SortMode mode)
        {
            this.sortMode = mode;

            // Remember selected photos
            var previousSelectedPhotos = new List<PhotoItem>(lb.SelectedItems.OfType<PhotoItem>());

            var navigator = ViewUtils.GetNavigator(this);
            navigator.ViewState.SortPhotos(mode);

            // Update data source
            var newPhotos = navigator.ViewState.GetCurrentPhotosToSelect();
            lb.ItemsSource = newPhotos;

            // Update selected items
            foreach (var item in previousSelectedPhotos)
            {
                // Each addition raises SelectionChanged, which sets any zero quantity to 1.
                lb.SelectedItems.Add(item);
            }

            ppSortPhotos.IsOpen = false;
        }

        private void UpdatePhotoProperties(PhotoItem p)
        {
            var navigator = ViewUtils.GetNavigator(this);

            // The quantity control is always collapsed first.
            p.SetQuantityVisibility = Visibility.Collapsed;

            // Quantity only drives selection when there is no product or the product is not a
            // composition.
            if (navigator.ViewState.SelectedProduct == null || !navigator.ViewState.SelectedProduct.IsComposition)
            {
                // if quantity is zero...
                if (p.Quantity == 0)
                {
                    // ... hide the quantity control ...
                    p.SetQuantityVisibility = Visibility.Collapsed;
                    // ...and deselect the Listbox element.
                    if (lb.SelectedItems.Contains(p))
                        lb.SelectedItems.Remove(p);
                }
                else
                {
                    // Any non-zero value is raised to at least 1; for example, -2 becomes 1.
                    p.Quantity = Math.Max(1, p.Quantity);
                }
            }
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            var navigator = ViewUtils.GetNavigator(this);
            var photosToSelect = navigator.ViewState.GetCurrentPhotosToSelect();
            foreach (var photo in photosToSelect)
            {
                // Per-product quantity controls are hidden on this page, and each photo's crop
                // rectangle is reset to an empty Rect.
                photo.ProductQuantityVisibility = Visibility.Collapsed;
                UpdatePhotoProperties(photo);
                // These handlers are removed again in WhenUnloaded.
                photo.PropertyChanged += WhenPhotoPropertyChanged;
                photo.CropRect = new Rect(0, 0, 0, 0);
            }

            lb.ItemsSource = photosToSelect;

            foreach (var photoAlreadySelected in navigator.ViewState.SelectedPhotos)
            {
                // Matched by OriginalClonedImageId because the view state holds clones, not the
                // listed instances. Adding a match raises SelectionChanged, which sets a zero
                // quantity to 1.
                var realPhoto = photosToSelect.FirstOrDefault(x => x.OriginalClonedImageId == photoAlreadySelected.OriginalClonedImageId);
                if (realPhoto != null)
                {
                    lb.SelectedItems.Add(realPhoto);
                    initialSelectedPhotos.Add(photoAlreadySelected);
                }
            }

            // The loader is given a separate List copy of the photos.
            navigator.ViewState.PhotoLoader.Enqueue(photosToSelect.ToList());
        }

        void WhenPhotoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Quantity changes are handled, and they all go through UpdatePhotoProperties.
            if (e.PropertyName.Equals("Quantity"))
            {
                var p = (PhotoItem)sender;
                UpdatePhotoProperties(p);
            }
        }

        private void WhenSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (PhotoItem p in e.AddedItems)
            {
                // A photo selected with a quantity of zero is bumped to 1 so that it counts as
                // ordered.
                if (p.Quantity == 0)
                {
                    p.Quantity = 1;
                }
                UpdatePhotoProperties(p);
            }

            foreach (PhotoItem p in e.RemovedItems)
            {
                // A deselected photo keeps its Quantity; only its control is collapsed.
                p.SetQuantityVisibility = Visibility.Collapsed;
            }
        }

        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            // Detach from the photos and unset the items source so that
            // the photos are not kept alive by this view
            var sourceAsEnumerable = lb.ItemsSource as IEnumerable<PhotoItem>;
            if (sourceAsEnumerable != null)
            {
                foreach (var item in sourceAsEnumerable)
                {
                    item.PropertyChanged -= WhenPhotoPropertyChanged;
                }
            }
            lb.ItemsSource = null;
        }
    }
}
