/*
 * Shows an order line as a book, one half-page at a time, where each order page after the first is
 * split into a left and a right half and page 0 supplies the first and last positions. On Loaded
 * it builds one OrderPageItem per sorted page, then a BookPageConfig table mapping each book
 * position to an item and a side, and starts an OrderPagePreparer. UpdatePage draws the half for a
 * position through getC into v1 or v2. When the preparer reports a page, a redraw is queued on the
 * dispatcher if that page is on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.Base.Utils;
using System.Windows.Media;
using System.Windows.Threading;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views.ViewPagesControls
{
    public partial class MultiPagesViewPagesControl : UserControl, IViewPagesControl
    {
        readonly OrderLine orderLine;
        IList<FrameworkElement> bookPages = new List<FrameworkElement>();
        /// <summary>
        /// Current book position, from 0 to bookPages.Count - 1.
        /// </summary>
        int currentBookpage = 0;
        private List<OrderPageItem> currentPageItems = new List<OrderPageItem>();
        int currentPage = 0;
        OrderPageItem currentPageItem;
        /// <summary>
        /// One entry per book position, built by InitBookPages; UpdatePage expects exactly one
        /// entry for each position.
        /// </summary>
        List<BookPageConfig> config = new List<BookPageConfig>();
        IList<OrderPageItem> pageItems = new List<OrderPageItem>();
        OrderPagePreparer preparer;

        public MultiPagesViewPagesControl()
        {
            InitializeComponent();
        }

        public MultiPagesViewPagesControl(OrderLine orderLine)
            : this()
        {
            this.orderLine = orderLine;
            this.Loaded += new RoutedEventHandler(MultiPagesViewPagesControl_Loaded);
            this.Unloaded += new RoutedEventHandler(MultiPagesViewPagesControl_Unloaded);
        }

        public IEnumerable<OrderPageItem> GetCurrentPageItems()
        {
            return currentPageItems;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Steps one book position back; at position 0 UpdatePage ignores the step.
            this.MoveToPage(-1);

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Steps one book position forward; past the last position UpdatePage ignores the step.
            this.MoveToPage(1);
        }

        /// <summary>
        /// Paints el2 through a VisualBrush on a full-size grid and shows it in a clipped canvas
        /// half as wide, so only one half is visible. With width 400 the canvas is 200 wide; the
        /// left half sits at 0, the right half at -200.
        /// </summary>
        Canvas getC(FrameworkElement el2, bool left)
        {
            Grid i2 = new Grid();
            i2.Width = el2.Width;
            i2.Height = el2.Height;
            VisualBrush b2 = new VisualBrush(el2);
            i2.Background = b2;

            Canvas cv = new Canvas();
            cv.Children.Add(i2);
            cv.Width = i2.Width / 2;
            cv.Height = i2.Height;

            if (left)
            {
                Canvas.SetLeft(i2, 0);
            }
            else
            {
                Canvas.SetLeft(i2, -1 * i2.Width / 2);
            }

            Canvas.SetTop(i2, 0);

            cv.ClipToBounds = true;
            return cv;
        }

        FrameworkElement GetPageItemByBookPage(int n)
        {
            return null;
        }

        void InitBookPages()
        {
            // Two numbered grids per sorted page; their count sets the range UpdatePage accepts.
            for (int i = 0; i < orderLine.GetSortedPages().Count * 2; i++)
            {
                Grid el = new Grid();
                el.Background = Brushes.White;
                el.Children.Add(
                    new TextBox { Text = i.ToString(), Foreground = Brushes.Black }
                    );
                bookPages.Add(el);
            }

            // With 3 pages the table is: 0 = page 0 right, 1 and 2 = page 1 left and right, 3 and
            // 4 = page 2 left and right, 5 = page 0 left. That is 2n entries, matching bookPages.
            // First() throws if pageItems is empty.
            this.config.Add(new BookPageConfig
            {
                OrderPageItem = pageItems.First(),
                OrderPageNo = 0,
                BookPageNo = this.config.Count,
                Left = false
            });

            // BookPageNo is taken from the running count, so positions stay consecutive.
            for (int i = 1; i < pageItems.Count; i++)
            {
                this.config.Add(new BookPageConfig
                {
                    OrderPageItem = pageItems[i],
                    OrderPageNo = i,
                    BookPageNo = this.config.Count,
                    Left = true
                });
                this.config.Add(new BookPageConfig
                {
                    OrderPageItem = pageItems[i],
                    OrderPageNo = i,
                    BookPageNo = this.config.Count,
                    Left = false
                });
            }
            this.config.Add(new BookPageConfig
            {
                OrderPageItem = pageItems.First(),
                OrderPageNo = 0,
                BookPageNo = this.config.Count,
                Left = true
            });

        }

        void LoadPages()
        {
            IList<OrderPage> orderPages = orderLine.GetSortedPages();
            foreach (OrderPage orderPage in orderPages)
            {
                OrderPageItem pageItem = new OrderPageItem(orderPage);
                pageItems.Add(pageItem);
                Size pageSize = orderLine.Product.GetPageSize(orderLine, currentPage);
                pageItem.ThumbnailSize = new Size(pageSize.Width, pageSize.Height);
            }
        }

        private void MoveToPage(int x)
        {
            // Positive x moves forward, negative moves back, relative to the current book
            // position.
            this.UpdatePage(currentBookpage + x);
        }

        void MultiPagesViewPagesControl_Loaded(object sender, RoutedEventArgs e)
        {
            ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            IList<PhotoItem> photoItems = viewNavigator.ViewState.PhotoLoader.Items.FilterByType<PhotoItem>();
            preparer = new OrderPagePreparer(orderLine, photoItems, viewNavigator.ViewState.PhotoLoader);

            // Subscribed before Start and UpdateAllPages so no PagePrepared they raise is missed.
            preparer.PagePrepared += preparer_PagePrepared;

            // LoadPages must come first, since InitBookPages reads pageItems; the second
            // UpdatePage(0) redraws in case page 0 was prepared meanwhile.
            LoadPages();
            InitBookPages();
            UpdatePage(0);
            preparer.Start();
            preparer.UpdateAllPages();
            UpdatePage(0);
        }

        void MultiPagesViewPagesControl_Unloaded(object sender, RoutedEventArgs e)
        {
            preparer.Stop();
        }

        void preparer_PagePrepared(object sender, PagePreparedEventArgs e)
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            if (viewNavigator != null)
            {
                foreach (OrderPageItem pi in pageItems)
                {
                    if (pi.Page == e.OrderPage)
                    {
                        // The cache reset and redraw are queued on the control's dispatcher at
                        // Background priority, not run inside the event.
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            pi.DeleteCache();
                            var el = pi.Element;

                            // Both halves of a page share one item, so a prepared page is redrawn
                            // on whichever side is showing.
                            if (pi == currentPageItem)
                            {
                                this.UpdatePage(currentBookpage);
                            }
                        }), DispatcherPriority.Background);

                        break;
                    }
                }
            }
        }

        void UpdatePage(int n)
        {
            // Positions outside 0 to bookPages.Count - 1 return without changing anything.
            if (n < 0 || n > bookPages.Count - 1)
            {
                return;
            }

            this.currentBookpage = n;

            // Single throws unless exactly one entry has this position; InitBookPages gives each
            // position one entry.
            BookPageConfig conf = config.Where(x => x.BookPageNo == n).Single();
            OrderPageItem pageItem = conf.OrderPageItem;

            // currentPageItems always holds just the item behind the shown half.
            currentPageItems.Clear();

            currentPageItem = pageItem;
            currentPageItems.Add(currentPageItem);

            FrameworkElement pageElement;

            //	Utilizzo la cache, quando presente
            if (currentPageItem.CachedElement == null)
            {
                // Until the preparer fills the cache, a white page with a waiting text is split in
                // its place.
                Grid el = new Grid();
                el.Background = Brushes.White;
                Viewbox vb = new Viewbox();
                var tb = new TextBlock { Text = LocManager.GetString("S_Texts_Wait"), Foreground = Brushes.LightGray };
                vb.Child = tb;
                el.Children.Add(vb);

                pageElement = el;
            }
            else
            {
                pageElement = currentPageItem.CreateControl();
                pageElement.DataContext = currentPageItem;
            }

            // Every position is sized with the product's size for page index 1.
            var pageSize = orderLine.Product.GetPageSize(orderLine, 1);

            Canvas.SetTop(pageElement, 0.0);
            Canvas.SetLeft(pageElement, 0.0);

            pageElement.Width = pageSize.Width;
            pageElement.Height = pageSize.Height;

            // A left half goes to v1 and clears v2; a right half goes to v2 and clears v1.
            if (conf.Left)
            {
                v1.Child = getC(pageElement, true);
                v2.Child = null;
            }
            else
            {
                v1.Child = null;
                v2.Child = getC(pageElement, false);
            }


        }

        /// <summary>
        /// Links one book position to the order page item it shows and to the half of that item
        /// (Left) that is visible.
        /// </summary>
        class BookPageConfig
        {
            public int BookPageNo { get; set; }
            public bool Left { get; set; }
            public OrderPageItem OrderPageItem { get; set; }
            public int OrderPageNo { get; set; }
        }
    }
}
