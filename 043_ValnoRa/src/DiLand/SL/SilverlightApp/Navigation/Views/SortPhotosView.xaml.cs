/*
 * Lets the user reorder the photos selected earlier in the navigation flow and confirm that order.
 * On load it takes the selected photos that have no error, hides their quantity controls and
 * numbers them 1, 2, 3 in their current order. It then gives them to the sortable list lb, which
 * compares them by position, and queues them on the view state's photo loader. The zoom commands
 * resize items in steps of 50, and confirming sorts the shared view state by position and marks it
 * sorted.
 */
#region Using Directives

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.SL;
using ValnoRa.Base.SL.SilverlightApp;
using ValnoRa.Base.SL.SilverlightApp.Navigation;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.DiLand.SL.ServerInterface;

#endregion

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
    public partial class SortPhotosView
    {
        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register(
            "ItemHeight", typeof(double), typeof(SortPhotosView),
            new PropertyMetadata(100.0));

        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register("ItemWidth",
            typeof(double), typeof(SortPhotosView),
            new PropertyMetadata(100.0));

        public SortPhotosView()
        {
            InitializeComponent();
            Loaded += WhenLoaded;

            Unloaded += WhenUnloaded;

            // The view is its own data context so its bindings can reach ItemHeight and ItemWidth.
            DataContext = this;
            // Starts items at 300, replacing the registered default of 100.
            ItemHeight = 300;
            ItemWidth = 300;
        }

        #region [ State ]
        #region Dependency Properties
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

        #endregion Dependency Properties
        #endregion [ State ]

        public bool ConfirmView()
        {
            var navigator = this.GetNavigator();
            // Re-sorts the shared view state by each photo's Position before flagging it sorted;
            // the method always returns true.
            navigator.ViewState.SortPhotos(SortMode.ByPosition);
            navigator.ViewState.Sorted = true;
            return true;
        }

        #region [ COMMANDS ]

        public void DecrementPhotoSize()
        {
            // Only the height is checked, and both sizes change together, so 300 goes to 250 and
            // then 200, where further calls do nothing.
            if (ItemHeight <= 200)
                return;

            ItemHeight -= 50;
            ItemWidth -= 50;
        }

        public void IncrementPhotoSize()
        {
            // There is no upper limit.
            ItemHeight += 50;
            ItemWidth += 50;
        }

        public void SelectAll()
        {
            lb.SelectAll();
        }

        public void SelectNone()
        {
            lb.SelectedItems.Clear();
        }

        #endregion [ COMMANDS ]

        #region Private Member Functions

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            var navigator = this.GetNavigator();
            // Photos flagged with Error are left out, so they are not numbered, listed or queued.
            var photos = navigator.ViewState.SelectedPhotos.Where(x => !x.Error).ToList();
            var pos = 1;
            foreach (var photo in photos)
            {
                photo.ProductQuantityVisibility = Visibility.Collapsed;
                photo.SetQuantityVisibility = Visibility.Collapsed;
                photo.Position = pos++;
            }
            
            navigator.ViewState.SortPhotos(SortMode.ByPosition);

            lb.Comparison = OrderViewState.CompareByPosition;
            lb.SetSortableSource(photos);

            navigator.ViewState.PhotoLoader.Enqueue(photos.ToList());
        }

        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            // Clearing the source detaches the list from the photos when the view leaves.
            lb.ItemsSource = null;
        }

        #endregion Private Member Functions
    }
}
