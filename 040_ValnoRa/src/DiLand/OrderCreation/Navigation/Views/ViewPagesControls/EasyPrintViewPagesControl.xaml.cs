/*
 * Shows one page at a time of an order line's printed product, with paging, a quantity stepper and
 * a wait placeholder while a page's images are still being prepared. When the control loads, it
 * builds one page item per sorted order page and starts an OrderPagePreparer. The preparer reports
 * finished pages through WhenPagePrepared, which queues a redraw on the UI dispatcher when that
 * page is the one on screen. Navigation commands and the prepared-page callback both go through
 * UpdatePage, which keeps currentPageNumber and currentPageItem in step. Unloading stops the
 * preparer and resumes the shared photo loader.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Workers;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Utils;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views.ViewPagesControls
{
    public partial class EasyPrintViewPagesControl : IViewPagesControl
    {
        /// <summary>
        /// The Supports* properties all default to false and are set once in the constructor from
        /// the gadget's option counts, so the XAML can bind to them to show or hide the matching
        /// controls.
        /// </summary>
        public static readonly DependencyProperty SupportsColorsProperty
            = DependencyProperty.Register("SupportsColors", typeof(bool), typeof(EasyPrintViewPagesControl), new UIPropertyMetadata(false));

        public static readonly DependencyProperty SupportsFirstAndLastPagesProperty
            = DependencyProperty.Register("SupportsFirstAndLastPages", typeof(bool), typeof(EasyPrintViewPagesControl), new UIPropertyMetadata(false));

        public static readonly DependencyProperty SupportsGraphicsProperty
            = DependencyProperty.Register("SupportsGraphics", typeof(bool), typeof(EasyPrintViewPagesControl), new UIPropertyMetadata(false));

        public static readonly DependencyProperty SupportsPagingProperty
            = DependencyProperty.Register("SupportsPaging", typeof(bool), typeof(EasyPrintViewPagesControl), new UIPropertyMetadata(false));

        public static readonly DependencyProperty SupportsPapersProperty
            = DependencyProperty.Register("SupportsPapers", typeof(bool), typeof(EasyPrintViewPagesControl), new UIPropertyMetadata(false));

        public static readonly DependencyProperty SupportsSizesProperty
            = DependencyProperty.Register("SupportsSizes", typeof(bool), typeof(EasyPrintViewPagesControl), new UIPropertyMetadata(false));

        private readonly CommandRegistry commandRegistry;
        private readonly Com.Calmelio.Gadget gadget;
        private readonly OrderLine orderLine;
        private readonly EasyPrintProduct product;

        /// <summary>
        /// pageItems holds one item per sorted order page, in the same order as the indexes passed
        /// to GetPageSize; currentPageNumber is an index into it.
        /// </summary>
        private readonly List<OrderPageItem> currentPageItems = new List<OrderPageItem>();
        /// <summary>
        /// Every dispatcher operation queued by WhenPagePrepared is added here.
        /// </summary>
        private readonly List<DispatcherOperation> operations = new List<DispatcherOperation>();
        
        private IList<OrderPageItem> pageItems = new List<OrderPageItem>();

        private OrderPageItem currentPageItem;
        private int currentPageNumber;

        /// <summary>
        /// photoLoader and preparer are only set in WhenLoaded, and only when a view navigator is
        /// found.
        /// </summary>
        private PhotoLoader photoLoader;

        private OrderPagePreparer preparer;

        public EasyPrintViewPagesControl()
        {
            // Must run before the other constructor's body, which reaches into named XAML elements
            // such as ChangePhotosButton.
            InitializeComponent();
        }

        private void UpdateCurrentPage()
        {
            // Shows a one-based page number against gadget.Pagine, not against pageItems.Count;
            // for example, index 0 with Pagine 4 passes 1 and 4 to the format string.
            CurrentPagesLabel.Content = LocManager.GetString("S_Views_EasyPrintViewPagesControl_CurrentPages",
                                                             currentPageNumber + 1, gadget.Pagine);
        }

        public EasyPrintViewPagesControl(OrderLine orderLine) : this()
        {
            this.orderLine = orderLine;
            // The cast throws InvalidCastException if the line's product is not an
            // EasyPrintProduct.
            product = (EasyPrintProduct) orderLine.Product;
            gadget = product.GetGadget();

            // Each option is offered only when there is more than one choice. With Pagine 2,
            // paging is on but the first and last page buttons stay off.
            SupportsPapers = gadget.Carte.Count > 1;
            SupportsGraphics = gadget.Grafiche.Count > 1;
            SupportsSizes = gadget.Taglie.Count > 1;
            SupportsColors = gadget.Colori.Count > 1;
            SupportsPaging = gadget.Pagine > 1;
            SupportsFirstAndLastPages = gadget.Pagine > 2;

            // The button caption is singular only when the gadget takes exactly one photo, and
            // sorting is hidden unless it takes more than one.
            ChangePhotosButton.Header = gadget.Foto == 1
                                            ? LocManager.GetString("S_Views_EasyPrintViewPagesControl_ChangeSinglePhoto")
                                            : LocManager.GetString("S_Views_EasyPrintViewPagesControl_ChangePhotos");
            SortPhotosButton.Visibility = gadget.Foto > 1 ? Visibility.Visible : Visibility.Collapsed;

            Loaded += WhenLoaded;
            Unloaded += WhenUnloaded;

            // Commands are registered by name, and the XAML refers to them by these strings.
            commandRegistry = new CommandRegistry(this);
            commandRegistry.Register("MoveToFirstPage", MoveToFirstPage);
            commandRegistry.Register("MoveToLastPage", MoveToLastPage);
            commandRegistry.Register("MoveToPreviousPage", MoveToPreviousPage);
            commandRegistry.Register("MoveToNextPage", MoveToNextPage);
            commandRegistry.Register("IncrementQuantity", () => ChangeQuantity(+1));
            commandRegistry.Register("DecrementQuantity", () => ChangeQuantity(-1));
            commandRegistry.Register("OpenEditPhotosButtonContextMenu", () => ViewUtils.OpenContextMenu(EditPhotosButton));

            CompositionWarningTextBlock.Text = product.CompositionWarning;
            // Runs before any page is loaded, so the label starts at page 1 of gadget.Pagine.
            UpdateCurrentPage();
        }

        public bool SupportsColors
        {
            get { return (bool)GetValue(SupportsColorsProperty); }
            set { SetValue(SupportsColorsProperty, value); }
        }

        public bool SupportsFirstAndLastPages
        {
            get { return (bool)GetValue(SupportsFirstAndLastPagesProperty); }
            set { SetValue(SupportsFirstAndLastPagesProperty, value); }
        }

        public bool SupportsGraphics
        {
            get { return (bool)GetValue(SupportsGraphicsProperty); }
            set { SetValue(SupportsGraphicsProperty, value); }
        }

        public bool SupportsPaging
        {
            get { return (bool)GetValue(SupportsPagingProperty); }
            set { SetValue(SupportsPagingProperty, value); }
        }

        public bool SupportsPapers
        {
            get { return (bool)GetValue(SupportsPapersProperty); }
            set { SetValue(SupportsPapersProperty, value); }
        }

        public bool SupportsSizes
        {
            get { return (bool)GetValue(SupportsSizesProperty); }
            set { SetValue(SupportsSizesProperty, value); }
        }

        public IEnumerable<OrderPageItem> GetCurrentPageItems()
        {
            // The list always holds one entry, and that entry is null until UpdatePage has
            // accepted a page.
            return new List<OrderPageItem>() { currentPageItem };
        }

        private void ChangeQuantity(int diff)
        {
            // The new quantity is raised to gadget.Min and kept only if it is positive. For
            // example, with quantity 1 and Min 1, a decrement gives 0, which is raised back to 1
            // and stored. With Min 0, the same decrement gives 0 and nothing changes. A stored
            // change also refreshes the text and asks the enclosing IOrderView for a new price.
            int q = orderLine.Quantity + diff;
            if (q < gadget.Min)
                q = gadget.Min;

            if (q > 0)
            {
                orderLine.Quantity = q;
                QuantityTextBlock.Text = orderLine.Quantity.ToString();
                this.FindAncestor<IOrderView>().UpdatePrice();
            }

        }

        private FrameworkElement GetLoadingPageElement()
        {
            return new Viewbox()
            {
                Child = new TextBlock()
                            {
                                Text = LocManager.GetString("S_Texts_Wait"),
                                Foreground = Brushes.LightGray
                            }
            };
        }

        private void LoadPagesItems()
        {
            // The list is cleared first so that a reload does not add a second copy of each page.
            pageItems.Clear();
            var pages = orderLine.GetSortedPages();
            var n = 0;
            foreach (var item in pages)
            {
                var pageItem = new OrderPageItem(item, null);
                pageItems.Add(pageItem);
                // n is the page's position in sorted order, the same index UpdatePage later passes
                // to GetPageSize.
                System.Windows.Size pageSize = orderLine.Product.GetPageSize(orderLine, n++);
                pageItem.ThumbnailSize = new System.Windows.Size(pageSize.Width, pageSize.Height);
            }
        }

        #region Commands

        #region Navigation

        // MOVEMENT COMMANDS ---------------------------------------------------

        private void MoveToFirstPage()
        {
            UpdatePage(0);
        }

        private void MoveToLastPage()
        {
            // With no pages this passes -1, which UpdatePage ignores.
            UpdatePage(pageItems.Count - 1);
        }

        private void MoveToNextPage()
        {
            // Moving past either end is rejected inside UpdatePage. For example, with 3 pages,
            // next from index 2 asks for 3, which is ignored, and the label is simply redrawn.
            UpdatePage(currentPageNumber + 1);
        }

        private void MoveToPreviousPage()
        {
            UpdatePage(currentPageNumber - 1);
        }

        // OTHER COMMANDS ------------------------------------------------------

        private void UpdatePage(int pageNumber)
        {
            // Out-of-range numbers leave the current page unchanged.
            if (pageNumber >= 0 && pageNumber < pageItems.Count)
            {
                currentPageNumber = pageNumber;
                currentPageItem = pageItems[pageNumber];

                Size pageSize = orderLine.Product.GetPageSize(orderLine, pageNumber);

                // Until the preparer has produced the page, a scaled "wait" text the size of the
                // page is shown in its place.
                if (currentPageItem.CachedElement == null)
                {
                    var loadingPageElement = GetLoadingPageElement();
                    Canvas.SetTop(loadingPageElement, 0);
                    Canvas.SetLeft(loadingPageElement, 0);
                    loadingPageElement.Width = pageSize.Width;
                    loadingPageElement.Height = pageSize.Height;

                    PreviewGrid.Children.Clear();
                    PreviewGrid.Children.Add(loadingPageElement);
                }
                else
                {
                    // Once cached, the page control is rebuilt, bound to its item and sized to the
                    // product's page size before it replaces whatever the preview held.
                    FrameworkElement element = currentPageItem.CreateControl();
                    element.DataContext = currentPageItem;
                    Canvas.SetTop(element, 0);
                    Canvas.SetLeft(element, 0);
                    element.Width = pageSize.Width;
                    element.Height = pageSize.Height;

                    FrameworkElement pageElement = element;

                    var boundsCheckControl = new Grid();
                    boundsCheckControl.Width = pageElement.Width;
                    boundsCheckControl.Height = pageElement.Height;

                    PreviewGrid.Children.Clear();
                    PreviewGrid.Children.Add(pageElement);

                    // The drop shadow is set only on this branch, so the placeholder alone never
                    // adds it.
                    PreviewGrid.Effect = new DropShadowEffect() { ShadowDepth = 0, BlurRadius = 20, Color = Colors.Black};
                }
            }

            // The label is refreshed even when the request was rejected.
            UpdateCurrentPage();
        }

        #endregion Navigation

        #endregion Commands

        #region Event Handling

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            // Without an OrderViewState navigator nothing is prepared, and the control stays on
            // its initial label with no page shown.
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
            if (viewNavigator != null)
            {
                var photos = viewNavigator.ViewState.PhotoLoader.Items.FilterByType<PhotoItem>();
                photoLoader = viewNavigator.ViewState.PhotoLoader;
                preparer = new OrderPagePreparer(orderLine, photos, viewNavigator.ViewState.PhotoLoader);
                preparer.PagePrepared += WhenPagePrepared;

                // Page items must exist before the preparer starts, because WhenPagePrepared finds
                // the prepared page by matching it against pageItems.
                LoadPagesItems();
                preparer.Start();
                preparer.UpdateAllPages();
                // Shows the first page, usually as the wait placeholder. ChangeQuantity(0) then
                // applies the Min rule to the stored quantity and writes the quantity text.
                UpdatePage(0);
                ChangeQuantity(0);
            }
        }

        void WhenPagePrepared(object sender, PagePreparedEventArgs e)
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
            if (viewNavigator != null)
                foreach (var pageItem in pageItems)
                    if (pageItem.Page == e.OrderPage)
                    {
                        var item = pageItem;
                        // The update is queued on the control's dispatcher at Background priority,
                        // so the item and the preview are changed on the UI thread.
                        operations.Add(this.Dispatcher.BeginInvoke((Action)delegate()
                            {
                                // Old cached output is dropped before the new images are set. The
                                // preview is redrawn only when the prepared page is still the
                                // current one.
                                item.DeleteCache();
                                item.Images = e.Images;
                                var image = item.Element;
                                var i = pageItems.IndexOf(item);
                                if (i == currentPageNumber)
                                    UpdatePage(i);
                            }, DispatcherPriority.Background));
                        break;
                    }
        }

        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            // Stopping the preparer and unsubscribing keep later prepared-page events from
            // reaching this control after it leaves the tree.
            preparer.Stop();
            PreviewGrid.Children.Clear();
            preparer.PagePrepared -= WhenPagePrepared;
            preparer = null;

            // Collecting, waiting for finalizers and collecting again also frees objects that were
            // only waiting to be finalized, which releases the cleared page images before the
            // photo loader resumes.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();

            photoLoader.Resume();
        }

        #endregion Event Handling
    }
}
