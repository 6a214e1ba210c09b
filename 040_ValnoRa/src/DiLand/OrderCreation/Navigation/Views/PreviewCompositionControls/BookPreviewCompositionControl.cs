/*
 * Shows a multi-page product as a page-turning book, where each order page is rendered once and
 * then cut into the book pages the product maps it to. OnApplyTemplate binds the Book template
 * part to bookPages and fills every slot with a fixed element or a loading placeholder. A page
 * turn raises PageIndexChanging, which steps currentPageIndex by two and refreshes the caption.
 * PageIndexChanged then calls NotifyPage, which keeps the order pages near the focused spread,
 * drops the caches of the others and asks the preparer to load the missing ones. OnPagePrepared
 * renders each loaded page into its slots through UpdatePage.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views.PreviewCompositionControls
{
	using ValnoRa.Base;
	using static ValnoRa.Base.Lang;
	using ValnoRa.ZenmeNix.Flexy;
	using ValnoRa.DiLand.Library.Domain;
	using ValnoRa.DiLand.OrderCreation.MediaLoading;
	using ValnoRa.Base.WindowsApp.Navigation;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Effects;
	using DevExpress.Utils.Commands;
	using DevExpress.Xpf.Controls;
    using ValnoRa.DiLand.Library.Domain.Products;


	/// <summary>
	/// Control for displaying previews of bookbinding products.
	/// </summary>
	public class BookPreviewCompositionControl : PreviewCompositionControl
	{
		/// <summary>
		/// One element per book page, indexed by book page position. Slots are replaced by index
		/// and never added or removed while shown, so the count stays at GetTotalBookPages.
		/// </summary>
		private readonly ObservableCollection<FrameworkElement> bookPages = new ObservableCollection<FrameworkElement>();
		private Book book;
		private BookNextPageCommand bookNextPageCommand;
		private BookPreviousPageCommand bookPreviousPageCommand;

		/// <summary>
		/// Position in book pages, moved two per turn. 0 is the front cover alone and
		/// bookPages.Count is the back; UpdateCurrentPageText builds the caption from it.
		/// </summary>
		private int currentPageIndex;
		/// <summary>
		/// Set by NotifyPage to the focused item, and also overwritten by UpdatePage when there is
		/// no flexy composition; OnPagePrepared compares against it.
		/// </summary>
		private OrderPageItem currentPageItem;
		/// <summary>
		/// When false, the changing handler only refreshes the caption, so a jump that sets
		/// currentPageIndex itself is not also stepped by two.
		/// </summary>
		private bool hasToUpdateCurrentPageIndexDuringPageIndexChanging = true;

		#region -- Constructors --

		static BookPreviewCompositionControl()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BookPreviewCompositionControl), new FrameworkPropertyMetadata(typeof(BookPreviewCompositionControl)));
		}


		public BookPreviewCompositionControl(OrderLine orderLine)
			: base(orderLine)
		{
		}

		#endregion
        
		/// <summary>
		/// Maps book.PageIndex to a spread number: odd indices round up, so index 3 gives 3/2+1 =
		/// 2, and index 4 gives 2. With a double cover, the last book page maps back to spread 0.
		/// </summary>
		public override int GetCurrentFlexyPage()
		{
			QuickBookProduct quickBookProduct = orderLine.Product as QuickBookProduct;
			if (quickBookProduct.IsCoverPageDouble == true && book.PageIndex == bookPages.Count - 1)
			{
				return 0;
			}
			if (book.PageIndex % 2 == 1)
			{
				return book.PageIndex / 2 + 1;
			}
			return book.PageIndex / 2;
		}

		public override void MoveToFirstPage()
		{
			this.ShowDropShadowEffect(false);
			// Cleared around the PageIndex assignment so that any PageIndexChanging raised by it
			// leaves the directly set currentPageIndex alone; it is restored afterwards.
			hasToUpdateCurrentPageIndexDuringPageIndexChanging = false;
			currentPageIndex = 0;
			book.PageIndex = 0;
			hasToUpdateCurrentPageIndexDuringPageIndexChanging = true;
		}

		public override void MoveToLastPage()
		{
			this.ShowDropShadowEffect(false);
			hasToUpdateCurrentPageIndexDuringPageIndexChanging = false;
			// bookPages.Count, not Count-1, is the value UpdateCurrentPageText treats as the back
			// page.
			currentPageIndex = bookPages.Count;
			book.PageIndex = book.PageCount - 1;
			hasToUpdateCurrentPageIndexDuringPageIndexChanging = true;
		}

		public override void MoveToNextPage()
		{
			this.ShowDropShadowEffect(false);
			// Set back to true so the command's turn steps currentPageIndex by two.
			hasToUpdateCurrentPageIndexDuringPageIndexChanging = true;
			bookNextPageCommand.Execute();
		}

		public override void MoveToPreviousPage()
		{
			this.ShowDropShadowEffect(false);
			hasToUpdateCurrentPageIndexDuringPageIndexChanging = true;
			bookPreviousPageCommand.Execute();
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The template must supply a Book named PART_Book; the cast fails otherwise.
			book = (Book)GetTemplateChild("PART_Book");
			book.ActiveAreaSize = new Size(1D, 1D);
			bookPreviousPageCommand = new BookPreviousPageCommand(book);
			bookNextPageCommand = new BookNextPageCommand(book);

			book.FirstPage = default(PageType);
			book.DataSource = bookPages;
			book.PageIndex = 0;
			book.PageIndexChanging += WhenBookControlPageIndexChanging;
			book.PageIndexChanged += WhenBookControlPageIndexChanged;
			book.PreviewMouseDown += WhenBookControlPreviewMouseDown;
			book.PreviewMouseUp += WhenBookControlPreviewMouseUp;

			Size bookControlSize = orderLine.Product.GetBookControlSize();
			book.Width = bookControlSize.Width;
			book.Height = bookControlSize.Height;

			// Every slot starts as a fixed or loading element, so the Book can show all pages
			// before any order page is prepared.
			for (int bi = 0; bi < orderLine.Product.GetTotalBookPages(orderLine); bi++)
			{
				this.bookPages.Add(GetDefaultPage(bi));
			}
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();
			// Refills the slots that OnUnloaded cleared, but only once the template has supplied
			// the book.
			if (book != null && this.bookPages.Count == 0)
			{
				for (int bi = 0; bi < orderLine.Product.GetTotalBookPages(orderLine); bi++)
				{
					this.bookPages.Add(GetDefaultPage(bi));
				}
			}
			// Focuses the front so the first pages and the last page are queued for loading.
			NotifyPage(0);
			UpdateCurrentPageText();
		}

		protected override void OnPagePrepared(OrderPageItem pageItem, Dictionary<string, ImageSource> images)
		{
			pageItem.DeleteCache();
			pageItem.Images = images;
			FrameworkElement fe = pageItem.Element;

			// The item's position in pageItems is the order page number that UpdatePage renders
			// into its book slots.
			UpdatePage(pageItems.IndexOf(pageItem));
			// Only when the prepared page is the focused one are the data source detached and
			// reattached, so the visible spread takes the replaced slots.
			if (pageItem == currentPageItem)
			{
				book.DataSource = null;
				book.DataSource = bookPages;
			}
		}

		protected override void OnUnloaded()
		{
			base.OnUnloaded();
			this.bookPages.Clear();
		}

		/// <summary>
		/// Renders order page pageNumber as a single element of the product's page size, then
		/// builds one container per book page the product maps it to. For example, an order page
		/// covering book pages 2 and 3 fills both slots, each with a different rectangle of the
		/// same element plus an optional overlay.
		/// </summary>
		protected override void UpdatePage(int pageNumber)
		{
			Size pageSize = orderLine.Product.GetPageSize(orderLine, pageNumber);
			Size controlSize = new Size(this.ActualWidth, this.ActualHeight);
			Size innerSize = SizeUtils.GetInnerSize(pageSize, controlSize);

			FrameworkElement pageElement = null;
			// A flexy composition takes precedence; its page is looked up by the same index.
			if (string.IsNullOrEmpty(orderLine.FlexyCompositionXml) == false)
			{
				FlexyComposition flexyComposition = orderLine.GetFlexyComposition();
				FlexyPage flexyPage = flexyComposition.Pages[pageNumber];
				FrameworkElement largeImage = flexyPage.RenderToPreviewElement(innerSize);
				pageElement = new Viewbox() { Child = largeImage };
				pageElement.IsHitTestVisible = false;
			}
			else
			{
				// Without cached content this returns, and the slots keep their default page until
				// OnPagePrepared calls again.
				currentPageItem = pageItems[pageNumber];
				if (currentPageItem.CachedElement == null)
				{
					return;
				}

				pageElement = currentPageItem.CreateControl();
				pageElement.DataContext = currentPageItem;
			}

			Canvas.SetTop(pageElement, 0d);
			Canvas.SetLeft(pageElement, 0d);
			pageElement.Width = pageSize.Width;
			pageElement.Height = pageSize.Height;

			ICollection<int> bookPageIndices = orderLine.Product.GetBookPagesByOrderLinePagePosition(orderLine, pageNumber);
			foreach (int bookPageIndex in bookPageIndices)
			{
				Rect bookPageRect = orderLine.Product.GetPageRectByBookPagePosition(orderLine, bookPageIndex);
				FrameworkElement overlayElement = orderLine.Product.GetOverlayElementByPagePosition(orderLine, bookPageIndex);

				Grid container = new Grid();
				container.Children.Add(GetBookPageInsidePageElement(pageElement, bookPageRect));
				if (overlayElement != null)
				{
					container.Children.Add(overlayElement);
				}

				// Replacing by index keeps the collection's length fixed.
				bookPages[bookPageIndex] = container;
			}
		}

		/// <summary>
		/// Paints the whole page element through a VisualBrush onto a grid of full page size. That
		/// grid is placed at (rect.X, rect.Y) inside a canvas of the rect's size that clips to its
		/// bounds.
		/// </summary>
		private Canvas GetBookPageInsidePageElement(FrameworkElement pageElement, Rect rect)
		{
			VisualBrush visualBrush = new VisualBrush(pageElement) { Stretch = Stretch.UniformToFill };
			Grid insideFixedPageElement = new Grid
			{
				Width = pageElement.Width,
				Height = pageElement.Height,
				Background = visualBrush,
				ClipToBounds = false
			};

			Canvas insideContainer = new Canvas
			{
				Width = rect.Width,
				Height = rect.Height,
				ClipToBounds = true
			};
			Canvas.SetTop(insideFixedPageElement, rect.Y);
			Canvas.SetLeft(insideFixedPageElement, rect.X);
			insideContainer.Children.Add(insideFixedPageElement);
			return insideContainer;
		}

		/// <summary>
		/// Uses the product's fixed element for this book position when there is one; otherwise it
		/// uses the loading placeholder.
		/// </summary>
		private FrameworkElement GetDefaultPage(int position)
		{
			FrameworkElement fixedElement = orderLine.Product.GetFixedElementByBookPosition(orderLine, position);
			if (fixedElement != null)
			{
				return fixedElement;
			}

			return GetLoadingPageElement();
		}

		private FrameworkElement GetLoadingPageElement()
		{
			Grid container = new Grid() { Background = Brushes.White };
			Viewbox viewContainer = new Viewbox()
			{
				Child = new TextBlock()
				{
					Text = LocManager.GetString("S_Texts_Wait"),
					Foreground = Brushes.LightGray
				}
			};
			container.Children.Add(viewContainer);

			return container;
		}

		/// <summary>
		/// pageNumber is a book page index. The order page that first contains it becomes the
		/// focus, or order page 0 if none does. The window covers the first and last order pages,
		/// the focus and up to three after it, and up to four before it. For 20 items with focus
		/// 10, that is {0,19,10,11,12,13,6,7,8,9}.
		/// </summary>
		private void NotifyPage(int pageNumber)
		{
			if (pageItems.Count == 0)
			{
				return;
			}

			if (pageNumber < 0)
			{
				pageNumber = 0;
			}

			int focusedPageItemPosition = 0;
			for (int i = 0; i < pageItems.Count; i++)
			{
				ICollection<int> bookPageIndices = orderLine.Product.GetBookPagesByOrderLinePagePosition(orderLine, i);
				if (bookPageIndices.Contains(pageNumber))
				{
					focusedPageItemPosition = i;
					break;
				}
			}
			pageNumber = focusedPageItemPosition;

			currentPageItem = pageItems[pageNumber];

			List<int> offsetBookLinePagesOfInterest = new List<int>();
			List<OrderPage> notLoadedOrderPages = new List<OrderPage>();
			List<int> pageNumbers = new List<int>() { 0, pageItems.Count - 1 };
			for (int i = pageNumber; i < Math.Min(pageNumber + 4, pageItems.Count); i++)
			{
				pageNumbers.Add(i);
			}
			for (int i = Math.Max(pageNumber - 4, 0); i < pageNumber; i++)
			{
				pageNumbers.Add(i);
			}
			// Uncached pages in the window are queued for loading. The book slots of every window
			// page are kept.
			foreach (int counter in pageNumbers.Distinct())
			{
				if (pageItems[counter].CachedElement == null)
				{
					notLoadedOrderPages.Add(pageItems[counter].Page);
				}
				ICollection<int> offsetBookPages = orderLine.Product.GetBookPagesByOrderLinePagePosition(orderLine, counter);
				foreach (int index in offsetBookPages)
				{
					if (offsetBookLinePagesOfInterest.Contains(index) == false)
					{
						offsetBookLinePagesOfInterest.Add(index);
					}
				}
			}

			// Every page item that is not queued for loading has its images cleared and its cache
			// deleted.
			foreach (OrderPageItem pageItem in pageItems)
			{
				if (notLoadedOrderPages.Contains(pageItem.Page) == false)
				{
					if (pageItem.Images != null)
					{
						pageItem.Images.Clear();
					}
					pageItem.DeleteCache();
				}
			}

			// Slots outside the window fall back to their default page.
			for (int i = 0; i < book.PageCount; i++)
			{
				if (offsetBookLinePagesOfInterest.Contains(i) == false)
				{
					bookPages[i] = GetDefaultPage(i);
				}
			}

			this.dispatcherViewManager.AbortPendingOperations();
			this.preparer.UpdatePages(notLoadedOrderPages.ToArray());
		}

		private void ShowDropShadowEffect(bool show)
		{
			if (show)
			{
				book.Effect = new DropShadowEffect { ShadowDepth = 0, BlurRadius = 20, Color = Colors.Black };
			}
			else
			{
				book.Effect = null;
			}
		}

		/// <summary>
		/// Negative positions are clamped to 0. With 20 book pages, index 0 shows single page 1,
		/// index 20 shows single page 20, and index 4 shows the pair 4 and 5.
		/// </summary>
		private void UpdateCurrentPageText()
		{
			currentPageIndex = currentPageIndex < 0 ? 0 : currentPageIndex;
			int totalPages = bookPages.Count;
			
			if (currentPageIndex == 0)
			{
				CurrentPageText = LocManager.GetString("S_Controls_BookViewPages_SingularCurrentPage", 1);
			}
			else if (currentPageIndex == totalPages)
			{
				CurrentPageText = LocManager.GetString("S_Controls_BookViewPages_SingularCurrentPage", totalPages);
			}
			else
			{
				CurrentPageText = LocManager.GetString("S_Controls_BookViewPages_DoubleCurrentPage", currentPageIndex, currentPageIndex + 1);
			}

			// With a flexy composition, the caption becomes the spread title at
			// currentPageIndex/2; index 4 gives spread 2. A position past the last spread shows
			// the back label.
			if (StringUtils.HasContent(orderLine.FlexyCompositionXml))
			{
				int flexyPageNr = currentPageIndex / 2;
				List<SpreadInfo> spreads = orderLine.Product.GetSpreads(orderLine, orderLine.GetFlexyComposition());

				if (flexyPageNr < 0)
				{
					return;
				}
				if (flexyPageNr >= spreads.Count)
				{
					CurrentPageText = LocManager.GetString("S_Config_Products_Spreads_Back");
					return;
				}

				SpreadInfo spreadInfo = spreads[flexyPageNr];
				CurrentPageText = spreadInfo.Title;
			}
		}

		#region -- Event Handlers --

		/// <summary>
		/// Restores the shadow removed at the move's start and loads pages around the new position.
		/// </summary>
		private void WhenBookControlPageIndexChanged(object sender, EventArgs e)
		{
			ShowDropShadowEffect(true);
			NotifyPage(currentPageIndex);
		}

		/// <summary>
		/// The direction comes only from comparing the new and old index, so each turn moves the
		/// position by exactly two.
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
			UpdateCurrentPageText();
		}

		private void WhenBookControlPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			ShowDropShadowEffect(false);
		}

		private void WhenBookControlPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			ShowDropShadowEffect(true);
		}

		#endregion

	}
}
