/*
 * Shows an order line's pages one at a time as a gadget preview, with paging and quantity
 * commands. The constructor sets the paging flags, registers the commands and hides the buttons
 * the product does not support, but the page items are built only in WhenLoaded. WhenLoaded also
 * creates an OrderPagePreparer over the photo loader's photo items. The preparer raises
 * PagePrepared for a page, and the handler resets that item's cache and redraws it if it is the
 * page on screen. UpdatePage is the one drawing path: a loading placeholder until the item has a
 * cached element, then the product's gadget preview. WhenUnloaded stops and detaches the preparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows.Media.Effects;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views.ViewPagesControls
{
    /// <summary>
    /// Interaction logic for GadgetViewPagesControl.xaml
    /// </summary>
    public partial class GadgetViewPagesControl : UserControl, IViewPagesControl
    {
        /// <summary>
        /// Set in the constructor to true only when there are more than two sorted pages: 3 pages
        /// give true, 2 give false.
        /// </summary>
        public static readonly DependencyProperty SupportsFirstAndLastPagesProperty = DependencyProperty.Register("SupportsFirstAndLastPages", typeof(Boolean), typeof(GadgetViewPagesControl), new UIPropertyMetadata(false));


        /// <summary>
        /// Set in the constructor to true when there is more than one sorted page: 1 page gives
        /// false, 2 give true.
        /// </summary>
        public static readonly DependencyProperty SupportsPagingProperty = DependencyProperty.Register("SupportsPaging", typeof(Boolean), typeof(GadgetViewPagesControl), new UIPropertyMetadata(false));


        // Fields
        private readonly CommandRegistry commandRegistry;
        readonly OrderLine orderLine;
        private List<OrderPageItem> currentPageItems = new List<OrderPageItem>();

        private OrderPageItem currentPageItem;
        /// <summary>
        /// Index into pageItems of the page on screen, changed only by UpdatePage after its bounds
        /// check.
        /// </summary>
        private int currentPageNumber;
        private Logger logger;
        private PhotoLoader photoLoader;
        /// <summary>
        /// One item per sorted page in the same order, so an index here is also the page index
        /// passed to GetPageSize; empty until WhenLoaded runs.
        /// </summary>
        private IList<OrderPageItem> pageItems = new List<OrderPageItem>();
        /// <summary>
        /// Exists only between WhenLoaded and WhenUnloaded; null outside that span.
        /// </summary>
        private OrderPagePreparer preparer;

        public GadgetViewPagesControl()
        {
            InitializeComponent();
        }

        public GadgetViewPagesControl(OrderLine orderLine)
            : this()
        {
            // Only this constructor sets the logger and hooks Loaded and Unloaded; the
            // parameterless one only builds the XAML content.
            logger = LogManager.GetLogger(this);

            this.orderLine = orderLine;
            this.Loaded += new RoutedEventHandler(WhenLoaded);
            this.Unloaded += new RoutedEventHandler(WhenUnloaded);                        

            var sortedPages = orderLine.GetSortedPages();
            this.SupportsPaging = (sortedPages.Count > 1);
            this.SupportsFirstAndLastPages = (sortedPages.Count > 2);

            commandRegistry = new CommandRegistry(this);

            commandRegistry.Register("MoveToFirstPage", MoveToFirstPage);
            commandRegistry.Register("MoveToLastPage", MoveToLastPage);
            commandRegistry.Register("MoveToPreviousPage", MoveToPreviousPage);
            commandRegistry.Register("MoveToNextPage", MoveToNextPage);

            // Both quantity commands go through ChangeQuantity, which drops any result below 1.
            commandRegistry.Register("IncrementQuantity", () => ChangeQuantity(1));
            commandRegistry.Register("DecrementQuantity", () => ChangeQuantity(-1));

            if (!this.orderLine.Product.ShowGadgetPreviewBackground(orderLine))
            {
                GadgetPreviewGrid.Background = null;
            }
            if (!this.orderLine.Product.HasFrames)
            {
                ChangeProductFrameButton.Visibility = Visibility.Collapsed;
            }
            if (!this.orderLine.Product.HasSizes)
            {
                ChangeProductSizeButton.Visibility = Visibility.Collapsed;
            }
            if (!this.orderLine.Product.HasColors)
            {
                ChangeProductColorButton.Visibility = Visibility.Collapsed;
            }
            if (!this.orderLine.Product.HasMultiPageGadgetThemes)
            {
                ChangeMultiPageGadgetProductThemeButton.Visibility = Visibility.Collapsed;
            }

            // pageItems is still empty here, so only the page label is written; no page is drawn
            // until Loaded.
            UpdateCurrentPage();
        }

        public bool SupportsFirstAndLastPages
        {
            get
            {
                return (bool)GetValue(SupportsFirstAndLastPagesProperty);
            }
            set
            {
                SetValue(SupportsFirstAndLastPagesProperty, value);
            }
        }

        public bool SupportsPaging
        {
            get
            {
                return (bool)GetValue(SupportsPagingProperty);
            }
            set
            {
                SetValue(SupportsPagingProperty, value);
            }
        }

        public IEnumerable<OrderPageItem> GetCurrentPageItems()
        {
            return currentPageItems;
        }

        private void ChangeQuantity(int diff)
        {
            // With quantity 1, a decrement gives 0 and nothing changes; a diff of 0 with a
            // positive quantity rewrites the same value and refreshes the text and price.
            var q = orderLine.Quantity + diff;
            if (q > 0)
            {
                orderLine.Quantity = q;
                // Every page of the line gets the same quantity as the line itself.
                foreach (OrderPage op in orderLine.Pages)
                {
                    op.Quantity = q;
                }
                QuantityTextBlock.Text = orderLine.Quantity.ToString();
                // Needs an IOrderView ancestor in the visual tree, and runs after the new quantity
                // is stored so the price uses it.
                this.FindAncestor<IOrderView>().UpdatePrice();

            }
        }

        /// <summary>
        /// The Viewbox scales the text to whatever width and height the caller sets on it.
        /// </summary>
        private FrameworkElement GetLoadingPageElement()
        {
            return new Viewbox
            {
                Child = new TextBlock
                {
                    Text = LocManager.GetString("S_Texts_LoadingElement"),
                    Foreground = Brushes.LightGray
                }
            };
        }

        /// <summary>
        /// Rebuilds pageItems, so a second Loaded does not duplicate every page.
        /// </summary>
        private void LoadPagesItems()
        {
            pageItems.Clear();
            IList<OrderPage> orderPages = orderLine.GetSortedPages();
            // n counts in sorted order, so each item gets the product's size for its own page
            // index.
            int n = 0;
            foreach (OrderPage orderPage in orderPages)
            {
                var pageItem = new OrderPageItem(orderPage);
                pageItems.Add(pageItem);
                var pageSize = orderLine.Product.GetPageSize(orderLine, n++);
                pageItem.ThumbnailSize = new Size(pageSize.Width, pageSize.Height);
            }
        }

        private void MoveToFirstPage()
        {
            UpdatePage(0);
        }

        private void MoveToLastPage()
        {
            // With no items this asks for page -1, which UpdatePage ignores.
            UpdatePage(pageItems.Count - 1);
        }

        private void MoveToNextPage()
        {
            // A step past either end is dropped by UpdatePage's bounds check, so the current page
            // stays as it is.
            UpdatePage(currentPageNumber + 1);
        }

        private void MoveToPreviousPage()
        {
            UpdatePage(currentPageNumber - 1);
        }

        private void UpdateCurrentPage()
        {
            // Shows a one-based position over the line's page count: currentPageNumber 0 with 4
            // pages passes 1 and 4.
            CurrentPagesLabel.Content = LocManager.GetString("S_Views_EasyPrintViewPagesControl_CurrentPages", currentPageNumber + 1, orderLine.Pages.Count);
        }

        private void UpdatePage(int pageNumber)
        {
            logger.Info("UpdatePage");
            // Valid pages are 0 to pageItems.Count - 1; anything else only logs and leaves the
            // display as it is.
            if ((pageNumber >= 0) && (pageNumber < pageItems.Count))
            {
                logger.Info("UpdatePage: pagina trovata");
                currentPageNumber = pageNumber;
                currentPageItem = pageItems[pageNumber];

                // Both branches size the page element to the product's size for this page index.
                Size pageSize = orderLine.Product.GetPageSize(orderLine, pageNumber);

                //	Utilizzo la cache, quando presente
                if (currentPageItem.CachedElement == null)
                {
                    // No cached element yet means the preparer has not finished this page, so a
                    // placeholder takes the page size.
                    FrameworkElement pageElement = GetLoadingPageElement();

                    Canvas.SetTop(pageElement, 0.0);
                    Canvas.SetLeft(pageElement, 0.0);

                    pageElement.Width = pageSize.Width;
                    pageElement.Height = pageSize.Height;
                    vb.Child = pageElement;
                }
                else
                {
                    // Built from the item, with the item as DataContext for the element's
                    // bindings.
                    FrameworkElement pageElement = currentPageItem.CreateControl();
                    pageElement.DataContext = currentPageItem;

                    Canvas.SetTop(pageElement, 0.0);
                    Canvas.SetLeft(pageElement, 0.0);

                    pageElement.Width = pageSize.Width;
                    pageElement.Height = pageSize.Height;
                    
                    // The preview grid's current rendered size is passed, so the gadget element is
                    // fitted to the grid as it is laid out at this moment.
                    var gadgetElement = orderLine.Product.GetGadgetPreviewElement(orderLine, pageElement, GadgetPreviewGrid.ActualWidth, GadgetPreviewGrid.ActualHeight);
                    // The wrapping grid takes the gadget element's own size before it is placed.
                    var grid = new Grid
                    {
                        Width = gadgetElement.Width,
                        Height = gadgetElement.Height
                    };
                    grid.Children.Add(gadgetElement);
                    vb.Child = grid;
                }

                if (vb.Child != null)
                {
                    // A new shadow effect is applied on every redraw, to the placeholder and the
                    // preview alike.
                    vb.Child.Effect = new DropShadowEffect
                    {
                        ShadowDepth = 0,
                        BlurRadius = 20,
                        Color = Colors.Black
                    };
                }

                UpdateCurrentPage();
            }
            else
            {
                logger.Info("UpdatePage: pagina non trovata");
            }
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            logger.Info("WhenLoaded");
            // Without a view navigator nothing is prepared and pageItems stays empty, so every
            // paging command is ignored.
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            if (viewNavigator != null)
            {
                IList<PhotoItem> photoItems = viewNavigator.ViewState.PhotoLoader.Items.FilterByType<PhotoItem>();

                photoLoader = viewNavigator.ViewState.PhotoLoader;
                preparer = new OrderPagePreparer(orderLine, photoItems, viewNavigator.ViewState.PhotoLoader);
                logger.Info("preparer creato");


                // Subscribing before Start and UpdateAllPages means no PagePrepared raised by them
                // is missed.
                preparer.PagePrepared += WhenPagePrepared;

                // Order matters: items must exist before UpdatePage(0) can show anything;
                // ChangeQuantity(0) writes the quantity text and price; the last UpdatePage(0)
                // redraws page 0 in case it was prepared meanwhile.
                LoadPagesItems();
                UpdatePage(0);
                preparer.Start();
                preparer.UpdateAllPages();
                ChangeQuantity(0);
                UpdatePage(0);
            }
        }

        private void WhenPagePrepared(object sender, PagePreparedEventArgs e)
        {
            logger.Info("WhenPagePrepared");
            foreach (OrderPageItem pageItem in pageItems)
            {
                // Items are matched to the event by page reference.
                if (pageItem.Page == e.OrderPage)
                {
                    logger.Info("WhenPagePrepared: pagina trovata");

                    // The old cache is cleared before the new images are set, so UpdatePage cannot
                    // reuse an element built from the previous images.
                    pageItem.DeleteCache();

                    logger.Info("WhenPagePrepared: dopo DeleteCache");
                    pageItem.Images = e.Images;
                    FrameworkElement pageElement = pageItem.Element;
                    logger.Info("WhenPagePrepared: Element creato");

                    var pageNumber = pageItems.IndexOf(pageItem);
                    // Pages that are not on screen are only refreshed in their item and drawn when
                    // navigated to.
                    if (pageNumber == currentPageNumber)
                    {
                        UpdatePage(pageNumber);
                    }
                    // Each page has one item, so the search ends at the first match.
                    break;
                }
            }
        }

        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            logger.Info("WhenUnloaded");
            // The preparer is stopped before its handler is removed, and then dropped; a later
            // Loaded creates a new one.
            if (preparer != null)
            {
                preparer.Stop();
            }

            // Releases the displayed page element when the control leaves the tree.
            vb.Child = null;

            if (preparer != null)
            {
                preparer.PagePrepared -= WhenPagePrepared;
            }
            preparer = null;

            // Finalizers run between the two collections, so objects they release are gathered by
            // the second.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }

}
