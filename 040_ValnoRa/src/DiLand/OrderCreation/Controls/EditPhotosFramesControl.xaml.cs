/*
 * Code-behind for a frame picker that shows the frames available for the current photo's product
 * in the media items control `mic`. `LoadFrames` picks the product's own frame category, or the
 * default one from settings, starts a new `MediaLoader` on it, and filters the items to valid
 * `ProductFrame`s. Choosing an item sends "ApplyProductFrame" with the frame's Oid. `prevProduct`
 * records the last product loaded so repeated calls for the same product are skipped. Unloading
 * stops the loader and clears it so the next load starts fresh.
 */
namespace ValnoRa.DiLand.OrderCreation.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.OrderCreation.MediaLoading;
    using ValnoRa.Base.WindowsApp.Navigation;
    using ValnoRa.DiLand.OrderCreation.Navigation;

    /// <summary>
    /// Interaction logic for EditPhotosFramesControl.xaml
    /// </summary>
    public partial class EditPhotosFramesControl : UserControl
    {
        /// <summary>
        /// The product whose frames are shown; it is null before the first load and after
        /// unloading.
        /// </summary>
        private Product prevProduct;
        private Product product;

        public EditPhotosFramesControl()
        {
            InitializeComponent();
            this.Loaded += WhenLoaded;
            this.Unloaded += WhenUnloaded;
            this.mic.SelectionChanged += WhenSelectionChanged;
        }

        /// <summary>
        /// Can run before the control is loaded. `LoadFrames` then returns early because no
        /// navigator is found, and `WhenLoaded` loads the frames later using the stored product.
        /// </summary>
        public void Initialize(PhotoItem photo)
        {
            this.product = photo.Product;
            LoadFrames();
        }

        private void LoadFrames()
        {
            var nav = this.GetViewNavigator<OrderViewState>();
            if (nav == null)
            {
                return;
            }

            // On the first load `prevProduct` is null, so loading proceeds. A second call for the
            // same product returns here without touching the view.
            if (this.product == this.prevProduct)
            {
                return;
            }

            this.prevProduct = this.product;

            PresentationCategory pcat;
            if (this.product.HasFrames)
            {
                pcat = this.product.GetFramePresentationCategory();
            }
            else
            {
                var sett = Settings.GetSettings(this.product.Session);
                pcat = sett.DefaultProductFramePresentationCategory;
            }

            // The previous loader is stopped and the items cleared before a new loader begins its
            // session, so items from the old category do not remain.
            if (this.mic.Loader != null)
            {
                this.mic.Loader.Stop();
            }

            this.mic.Clear();

            this.mic.Loader = new MediaLoader(0);
            this.mic.Loader.Start();

            var rootGroup = new PresentationCategoryMediaGroup(pcat, null);
            this.mic.Loader.BeginSession(rootGroup, true, false);
            this.mic.ApplyFilter(this.mic.Loader.Root);
            // Only `ProductFrame` items that `DomainHelper` accepts for the current product pass
            // the filter; every other item is rejected.
            this.mic.ApplyItemsFilter(
                x =>
                {
                    var pi = x as PresentationItemMediaItem;
                    if (pi != null)
                    {
                        var pf = pi.Item as ProductFrame;
                        if (pf != null)
                        {
                            return DomainHelper.IsValidProductFrame(this.prevProduct, pf);
                        }
                    }

                    return false;
                });

            if (DiLand.WindowsApp.DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro)
            {
                // In this system mode the view is fixed at three rows before the column count is
                // calculated.
                this.mic.Rows = 3;
            }
            this.mic.AutoCalcColumns();
            this.mic.UpdateView(null);
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            LoadFrames();
        }

        private void WhenSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var mic = (MediaItemsControl)sender;

            var pi = mic.SelectedItem as PresentationItemMediaItem;
            if (pi != null)
            {
                var pf = pi.Item as ProductFrame;

                if (pf != null)
                {
                    // The frame's Oid is passed rather than the object itself.
                    this.ExecuteParameterizedCommand("ApplyProductFrame", pf.Oid);
                }
            }
        }

        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.mic.Loader != null)
            {
                this.mic.Loader.Stop();
            }

            this.mic.Clear();
            // Resetting this field makes the next `WhenLoaded` reload the frames even if the
            // product has not changed.
            this.prevProduct = null;
        }
    }
}
