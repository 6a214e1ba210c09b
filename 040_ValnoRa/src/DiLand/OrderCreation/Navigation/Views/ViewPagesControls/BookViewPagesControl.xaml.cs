/*
 * Shows an order line's pages in a DevExpress book control that flips through spreads, and draws
 * each order page only once its images are prepared. The constructor fills bookPages with one
 * fixed element or "wait" placeholder per book page. On load, pageItems is built from the sorted
 * order pages and an OrderPagePreparer is started. Each flip moves a page counter, and NotifyPage
 * keeps a small window of order pages around it, frees the rest and asks the preparer for what is
 * missing. Prepared pages come back through PagePrepared and are drawn on the dispatcher into
 * their book page slots; unloading stops the preparer and releases all of it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using DevExpress.Xpf.Controls;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views.ViewPagesControls
{
	/// <summary>
	/// Interaction logic for BookViewPagesControl.xaml
	/// </summary>
	public partial class BookViewPagesControl : UserControl, IViewPagesControl
	{
		/// <summary>
		/// Bindable flags, all false by default; the constructor sets them from the product's
		/// capabilities.
		/// </summary>
		public static readonly DependencyProperty CanChangeBackgroundProperty =
			DependencyProperty.Register("CanChangeBackground", typeof (bool), typeof (BookViewPagesControl),
			                            new UIPropertyMetadata(false));

		public static readonly DependencyProperty CanChangePhotoBookTitleProperty =
			DependencyProperty.Register("CanChangePhotoBookTitle", typeof (bool), typeof (BookViewPagesControl),
			                            new UIPropertyMetadata(false));

		public static readonly DependencyProperty IsPhotoAlbumProperty =
			DependencyProperty.Register("IsPhotoAlbum", typeof (bool), typeof (BookViewPagesControl),
			                            new UIPropertyMetadata(false));

		/// <summary>
		/// Number of order pages, starting at the current one, kept loaded ahead of it; the same
		/// count is also kept behind it.
		/// </summary>
		private const int NUM_PRELOADED_PAGES = 4;

		/// <summary>
		/// One element per book page, in book page order; this is the book control's DataSource, so
		/// replacing an entry changes what that page shows.
		/// </summary>
		private readonly ObservableCollection<FrameworkElement> bookPages = new ObservableCollection<FrameworkElement>();
		private readonly BookNextPageCommand bookNextPageCommand;

		private readonly BookPreviousPageCommand bookPreviousPageCommand;

		private readonly CommandRegistry commandRegistry;
		private readonly OrderLine orderLine;

		/// <summary>
		/// Book page counter that drives the page label and NotifyPage; it moves by two per flip
		/// because each flip turns a whole spread.
		/// </summary>
		private int currentPageIndex;
		private List<OrderPageItem> currentPageItems = new List<OrderPageItem>();
		private OrderPageItem currentPageItem;

		/// <summary>
		/// While false, PageIndexChanging leaves currentPageIndex alone, so a jump that has already
		/// set the counter is not also moved by two.
		/// </summary>
		private bool hasToUpdateCurrentPageIndexDuringPageIndexChanging = true;

		private PhotoLoader photoLoader;

		private OrderPagePreparer preparer;

		/// <summary>
		/// Dispatcher operations queued by WhenPagePrepared, kept so ClearPending can abort those
		/// not yet run.
		/// </summary>
		private List<System.Windows.Threading.DispatcherOperation> operations = new List<System.Windows.Threading.DispatcherOperation>();

		/// <summary>
		/// One item per order page, in GetSortedPages order, so an item's index is its order page
		/// position.
		/// </summary>
		private IList<OrderPageItem> pageItems = new List<OrderPageItem>();

		public BookViewPagesControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// A product-defined fixed element for this book position if there is one, else the white
		/// "wait" placeholder.
		/// </summary>
		private FrameworkElement GetDefaultPage(int position)
		{
			var xpage = this.orderLine.Product.GetFixedElementByBookPosition(this.orderLine, position);

			if (xpage != null)
				return xpage;

			return this.GetLoadingPageElement();
		}

		/// <summary>
		/// Wiring order matters: the book control's handlers and data source are set before the
		/// pages are filled, and UpdateCurrentPage runs early so the label shows page 1 from the
		/// start.
		/// </summary>
		public BookViewPagesControl(OrderLine orderLine)
			: this()
		{
			this.orderLine = orderLine;

			this.IsPhotoAlbum = orderLine.Product.IsPhotoAlbum;
			this.CanChangePhotoBookTitle = orderLine.Product.RequiresPhotoBookTitle == YesNoOptional.No;
			this.CanChangeBackground = orderLine.Product.SupportsGraphics && orderLine.Product.HasBackgrounds;

			var bookControl = this.BookControl;

			this.bookPreviousPageCommand = new BookPreviousPageCommand(bookControl);
			this.bookNextPageCommand = new BookNextPageCommand(bookControl);

			// The first page sits on the right, so book page 0 is shown alone as a cover, which is
			// why UpdateCurrentPage gives index 0 a single page number.
			bookControl.FirstPage = PageType.Right;
			bookControl.DataSource = this.bookPages;
			bookControl.PageIndex = 0;

			bookControl.PageIndexChanging += this.WhenBookControlPageIndexChanging;
			bookControl.PageIndexChanged += this.WhenBookControlPageIndexChanged;
			bookControl.PreviewMouseDown += this.WhenBookControlPreviewMouseDown;
			bookControl.PreviewMouseUp += this.WhenBookControlPreviewMouseUp;

			this.UpdateCurrentPage();

			var bookControlSize = orderLine.Product.GetBookControlSize();

			bookControl.Width = bookControlSize.Width;
			bookControl.Height = bookControlSize.Height;

			var totalPaginas = orderLine.Product.GetTotalBookPages(orderLine);

			for(int c = 0; c < totalPaginas; c++)
			{
				bookPages.Add(GetDefaultPage(c));
			}

			this.Loaded += this.WhenLoaded;
			this.Unloaded += this.WhenUnloaded;

			this.commandRegistry = new CommandRegistry(this);
			this.commandRegistry.Register("MoveToFirstBookPage", this.MoveToFirstBookPage);
			this.commandRegistry.Register("MoveToLastBookPage", this.MoveToLastBookPage);
			this.commandRegistry.Register("MoveToPreviousBookPage", this.MoveToPreviousBookPage);
			this.commandRegistry.Register("MoveToNextBookPage", this.MoveToNextBookPage);
			this.commandRegistry.Register("IncrementQuantity", () => this.ChangeQuantity(1));
			this.commandRegistry.Register("DecrementQuantity", () => this.ChangeQuantity(-1));
		}

		#region IViewPagesControl Members

		public bool CanChangeBackground
		{
			get
			{
				return (bool)GetValue(CanChangeBackgroundProperty);
			}
			set
			{
				SetValue(CanChangeBackgroundProperty, value);
			}
		}

		public bool CanChangePhotoBookTitle
		{
			get
			{
				return (bool)GetValue(CanChangePhotoBookTitleProperty);
			}
			set
			{
				SetValue(CanChangePhotoBookTitleProperty, value);
			}
		}

		public bool IsPhotoAlbum
		{
			get
			{
				return (bool)GetValue(IsPhotoAlbumProperty);
			}
			set
			{
				SetValue(IsPhotoAlbumProperty, value);
			}
		}

		/// <summary>
		/// Returns a one-entry list that holds null until NotifyPage or UpdatePage has set
		/// currentPageItem.
		/// </summary>
		public IEnumerable<OrderPageItem> GetCurrentPageItems()
		{
			return new List<OrderPageItem> { this.currentPageItem };
		}

		/// <summary>
		/// Results of zero or less are ignored, so the quantity stays at least 1; a diff of 0 only
		/// refreshes the text and the order view's price, as WhenLoaded uses it.
		/// </summary>
		private void ChangeQuantity(int diff)
		{
			var quantity = this.orderLine.Quantity + diff;

			if (quantity > 0)
			{
				this.orderLine.Quantity = quantity;
				this.QuantityTextBlock.Text = this.orderLine.Quantity.ToString();

				var orderView = this.FindAncestor<IOrderView>();
				orderView.UpdatePrice();
			}
		}

		/// <summary>
		/// Paints the whole page element as a brush onto a grid offset by rect.X and rect.Y inside
		/// a canvas of rect's size that clips, so only the part under rect shows; for example, a
		/// rect at X = -400 with Width 400 over an 800-wide element shows its right half.
		/// </summary>
		private Canvas GetBookPageInsidePageElement(FrameworkElement pageElement, Rect rect)
		{
			var brush = new VisualBrush(pageElement)
			{
				Stretch = Stretch.UniformToFill
			};

			var grid = new Grid
			{
				Width = pageElement.Width,
				Height = pageElement.Height,
				Background = brush,
				ClipToBounds = false
			};

			var canvas = new Canvas
			{
				Width = rect.Width,
				Height = rect.Height,
				ClipToBounds = true
			};

			Canvas.SetTop(grid, rect.Y);
			Canvas.SetLeft(grid, rect.X);
			canvas.Children.Add(grid);

			return canvas;
		}

		private FrameworkElement GetLoadingPageElement()
		{
			var grid = new Grid
			{
				Background = Brushes.White
			};

			var textBlock = new TextBlock
			{
				Text = LocManager.GetString("S_Texts_Wait"),
				Foreground = Brushes.LightGray
			};

			var viewport = new Viewbox
			{
				Child = textBlock
			};

			grid.Children.Add(viewport);

			return grid;
		}

		/// <summary>
		/// Appends to pageItems, which is only safe because WhenUnloaded clears the list; every
		/// item gets the size of page position 1 as its thumbnail size.
		/// </summary>
		private void LoadPagesItems()
		{
			var items = orderLine.GetSortedPages();

			foreach (var orderPage in items)
			{
				var pageItem = new OrderPageItem(orderPage);
				pageItems.Add(pageItem);

				var thumbnailSize = orderLine.Product.GetPageSize(orderLine, 1);
				pageItem.ThumbnailSize = new Size(thumbnailSize.Width, thumbnailSize.Height);
			}
		}

		private void MoveToFirstBookPage()
		{
			ShowDropShadowEffect(false);

			// The flag is switched off around the PageIndex change so PageIndexChanging does not
			// add or subtract two from the counter set just above.
			hasToUpdateCurrentPageIndexDuringPageIndexChanging = false;
			currentPageIndex = 0;
			BookControl.PageIndex = 0;
			hasToUpdateCurrentPageIndexDuringPageIndexChanging = true;
		}

		private void MoveToLastBookPage()
		{
			ShowDropShadowEffect(false);

			hasToUpdateCurrentPageIndexDuringPageIndexChanging = false;
			// The counter is set to the page count, not the last index, so UpdateCurrentPage takes
			// its single last page branch.
			currentPageIndex = bookPages.Count;
			BookControl.PageIndex = BookControl.PageCount - 1;
			hasToUpdateCurrentPageIndexDuringPageIndexChanging = true;
		}

		private void MoveToNextBookPage()
		{
			ShowDropShadowEffect(false);

			// Flips raised by the commands must move the counter, so the flag is forced on here.
			hasToUpdateCurrentPageIndexDuringPageIndexChanging = true;
			bookNextPageCommand.Execute();
		}

		private void MoveToPreviousBookPage()
		{
			ShowDropShadowEffect(false);

			hasToUpdateCurrentPageIndexDuringPageIndexChanging = true;
			bookPreviousPageCommand.Execute();
		}

		private void ShowDropShadowEffect(bool show)
		{
			if (show)
			{
				BookControl.Effect = new DropShadowEffect
				{
					ShadowDepth = 0,
					BlurRadius = 20,
					Color = Colors.Black
				};
			}
			else
			{
				BookControl.Effect = null;
			}
		}

		/// <summary>
		/// Turns the counter into the label: 0 shows page 1, a value equal to the page count shows
		/// that last page alone, and any other value shows a spread; for example, after two forward
		/// flips the counter is 4 and the label shows 4 and 5.
		/// </summary>
		private void UpdateCurrentPage()
		{
			currentPageIndex = currentPageIndex < 0 ? 0 : currentPageIndex;
			var pages = bookPages.Count;

			if (currentPageIndex == 0)
			{
				CurrentPagesLabel.Content = LocManager.GetString("S_Controls_BookViewPages_SingularCurrentPage", 1);

				return;
			}

			if (currentPageIndex == pages)
			{
				CurrentPagesLabel.Content = LocManager.GetString("S_Controls_BookViewPages_SingularCurrentPage", pages);

				return;
			}

			CurrentPagesLabel.Content = LocManager.GetString("S_Controls_BookViewPages_DoubleCurrentPage", currentPageIndex, currentPageIndex + 1);
		}

		private void UpdatePage(int pageNumber)
		{
		    // Nothing is drawn while the item has no CachedElement; the item still becomes
		    // currentPageItem.
		    currentPageItem = this.pageItems[pageNumber];

            {
                var cachedElement = currentPageItem.CachedElement;
                if (cachedElement == null)
                    return;
            }

			var pageSize = orderLine.Product.GetPageSize(orderLine, pageNumber);
			var pageElement = currentPageItem.CreateControl();
			pageElement.DataContext = this.currentPageItem;

			Canvas.SetTop(pageElement, 0);
			Canvas.SetLeft(pageElement, 0);
			pageElement.Width = pageSize.Width;
			pageElement.Height = pageSize.Height;

			// One order page may cover several book pages; each gets its own clipped view of the
			// same element, with the product's overlay layered on top when there is one.
			var pages = orderLine.Product.GetBookPagesByOrderLinePagePosition(orderLine, pageNumber);

			foreach (var page in pages)
			{
				var rect = orderLine.Product.GetPageRectByBookPagePosition(orderLine, page);
				var overlayElement = orderLine.Product.GetOverlayElementByPagePosition(orderLine, page);

				var layers = new Grid();
				layers.Children.Add(GetBookPageInsidePageElement(pageElement, rect));

				if (overlayElement != null)
					layers.Children.Add(overlayElement);

				bookPages[page] = layers;
			}
		}

		/// <summary>
		/// pageNumber arrives as a book page index and is turned into the order page position whose
		/// book pages contain it; if none matches, position 0 is used.
		/// </summary>
		private void NotifyPage(int pageNumber)
		{
			if (pageItems.Count == 0)
				return;

			if (pageNumber < 0)
			{
				pageNumber = 0;
			}

			var position = 0;

			for (int c = 0; c < pageItems.Count; c++)
			{
				var v = orderLine.Product.GetBookPagesByOrderLinePagePosition(orderLine, c);

				if (v.Contains(pageNumber))
				{
					position = c;
					break;
				}
			}

			pageNumber = position;

			this.currentPageItem = pageItems[pageNumber];

			var usefulBookPages = new List<int>();
			var pagesNeeded = new List<OrderPage>();

			// Load order is order page 0, then up to four pages from the current one forward, then
			// up to four before it; for example, at position 6 of 20 it is 0, 6, 7, 8, 9, 2, 3, 4,
			// 5.
			var loadOrder = new List<int> { 0 };

			for (var c = pageNumber; c < Math.Min(pageNumber + NUM_PRELOADED_PAGES, pageItems.Count); c++)
			{
				loadOrder.Add(c);
			}

			for (var c = Math.Max(pageNumber - NUM_PRELOADED_PAGES, 0); c < pageNumber; c++)
			{
				loadOrder.Add(c);
			}

			foreach (int c in loadOrder.Distinct())
			{
                // Only items without a cached element are requested from the preparer; all of them
                // still mark their book pages as in use.
                if(pageItems[c].CachedElement == null)
	                pagesNeeded.Add(pageItems[c].Page);

				var v = orderLine.Product.GetBookPagesByOrderLinePagePosition(orderLine, c);

				foreach (var value in v)
				{
					if (!usefulBookPages.Contains(value))
						usefulBookPages.Add(value);
				}
			}

			// Items outside the preload window lose their images and cache, so memory is
			// held only for pages near the current one.
			foreach (var p in pageItems)
			{
				if (!loadOrder.Contains(pageItems.IndexOf(p)))
				{
					if (p.Images != null)
						p.Images.Clear();

					p.DeleteCache();
				}
			}

			// Book pages outside the window go back to their defaults; the loop runs to
			// BookControl.PageCount but indexes bookPages, so the two counts have to match.
			for (int c = 0; c < BookControl.PageCount; c++)
			{
				if (!usefulBookPages.Contains(c))
				{
					bookPages[c] = GetDefaultPage(c);
				}
			}

			// Queued redraws from earlier requests are aborted before the new request, so a page
			// outside the new window is not drawn over the defaults just set.
			ClearPending();

			this.preparer.UpdatePages(pagesNeeded.ToArray());
		}

		private void WhenBookControlPageIndexChanged(object sender, EventArgs e)
		{
			ShowDropShadowEffect(true);

			// The counter, already moved during PageIndexChanging, is passed on as the book page
			// index to load around.
			NotifyPage(currentPageIndex);
		}

		/// <summary>
		/// The direction comes from comparing the new and old index, not from their difference, so
		/// each change moves the counter by exactly two.
		/// </summary>
		private void WhenBookControlPageIndexChanging(object sender, PageIndexChangingEventArgs e)
		{
			if (hasToUpdateCurrentPageIndexDuringPageIndexChanging)
			{
				if (e.NewPageIndex > e.OldPageIndex)
				{
					currentPageIndex += 2;
				}
				else
				{
					currentPageIndex -= 2;
				}
			}

			UpdateCurrentPage();
		}

		private void WhenBookControlPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			ShowDropShadowEffect(false);
		}

		private void WhenBookControlPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			ShowDropShadowEffect(true);
		}

		/// <summary>
		/// Does nothing when no view navigator is found; the preparer needs its photo loader and
		/// photo items.
		/// </summary>
		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
			var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

			if (viewNavigator != null)
			{
				var items = viewNavigator.ViewState.PhotoLoader.Items.FilterByType<PhotoItem>();

				this.photoLoader = viewNavigator.ViewState.PhotoLoader;

				this.preparer = new OrderPagePreparer(orderLine, items,
					viewNavigator.ViewState.PhotoLoader);
				this.preparer.PagePrepared += WhenPagePrepared;

				// The constructor has already filled bookPages, so this refill only runs when an
				// earlier unload has cleared it.
				if (bookPages.Count == 0)
				{
					var totalPaginas = orderLine.Product.GetTotalBookPages(orderLine);
					for (int c = 0; c < totalPaginas; c++)
					{
						bookPages.Add(GetDefaultPage(c));
					}
					this.BookControl.DataSource = this.bookPages;
				}

				LoadPagesItems();

				preparer.Start();

				// UpdatePage(0) runs before NotifyPage(0) has asked for any page, so it draws page
				// 0 only if that item already has a cached element.
				UpdatePage(0);
				NotifyPage(0);

				this.ChangeQuantity(0);
			}
		}

		/// <summary>
		/// The first item whose Page matches gets its redraw queued at Background priority on the
		/// control's dispatcher, and the operation is recorded so ClearPending can abort it.
		/// </summary>
		private void WhenPagePrepared(object sender, PagePreparedEventArgs e)
		{
			var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

			if (viewNavigator != null)
			{
				foreach (var pageItem in this.pageItems)
				{
                    Action OnPrepared = null;
                    if (pageItem.Page == e.OrderPage)
                    {
                        this.operations.Add( this.Dispatcher.BeginInvoke(OnPrepared = new Action(() =>
                        {
                            // Old cache is dropped before the new images are set; UpdatePage then
                            // returns early unless the item has a CachedElement.
                            pageItem.DeleteCache();
                            pageItem.Images = e.Images;
							var element = pageItem.Element;
                            this.UpdatePage(this.pageItems.IndexOf(pageItem));

                            if (pageItem == this.currentPageItem)
                            {
								// Resetting the data source and setting it again makes the book
								// control read the replaced elements of the page on show.
								this.BookControl.DataSource = null;
								this.BookControl.DataSource = this.bookPages;			
                            }
                        }), System.Windows.Threading.DispatcherPriority.Background));
                        break;
                    }
				}
			}
		}

		/// <summary>
		/// Only operations still pending are aborted; the list is emptied either way.
		/// </summary>
		private void ClearPending()
		{
			foreach (var op in this.operations)
			{
				if (op.Status == System.Windows.Threading.DispatcherOperationStatus.Pending)
					op.Abort();
			}
			this.operations.Clear();
		}

		/// <summary>
		/// The preparer is stopped and unhooked before caches are dropped, and pending redraws are
		/// aborted, so no prepared page reaches the cleared collections after this point.
		/// </summary>
		private void WhenUnloaded(object sender, RoutedEventArgs e)
		{
			if (this.preparer != null)
				this.preparer.Stop();
			this.BookControl.DataSource = null;
			if (this.preparer != null)
				this.preparer.PagePrepared -= this.WhenPagePrepared;
			this.preparer = null;

            ClearPending();

			foreach (var item in this.pageItems)
			{
				item.DeleteCache();
			}
			this.pageItems.Clear();

			bookPages.Clear();
			// A second collection after WaitForPendingFinalizers also reclaims objects that were
			// only freed by running finalizers.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		#endregion
	}
}
