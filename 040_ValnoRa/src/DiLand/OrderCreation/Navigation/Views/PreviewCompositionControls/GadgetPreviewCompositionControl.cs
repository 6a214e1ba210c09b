/*
 * Shows one order page at a time, or all flexy pages stacked together, inside the product's gadget
 * preview element in PART_Container. Each navigation method passes a target number to UpdatePage.
 * UpdatePage renders from the flexy composition when there is composition XML, and otherwise from
 * the cached page item, showing a loading element until OnPagePrepared re-runs it for that page.
 * currentPageNumber is the only position state and feeds both the caption and GetCurrentOrderPage.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views.PreviewCompositionControls
{
	using ValnoRa.Base;
	using static ValnoRa.Base.Lang;
	using ValnoRa.Base.WindowsApp;
	using ValnoRa.Base.WindowsApp.Navigation;
	using ValnoRa.ZenmeNix.Flexy;
	using ValnoRa.DiLand.Library.Domain;
	using ValnoRa.DiLand.OrderCreation.MediaLoading;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
    using ValnoRa.Base.IO;


	public class GadgetPreviewCompositionControl : PreviewCompositionControl
	{
		/// <summary>
		/// Zero-based index of the page shown; UpdatePage changes it only for targets it accepts.
		/// </summary>
		private int currentPageNumber;
		private Decorator container;
        private Grid gridContainer;

		#region -- Constructors --
		
		static GadgetPreviewCompositionControl()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GadgetPreviewCompositionControl), new FrameworkPropertyMetadata(typeof(GadgetPreviewCompositionControl)));
		}


		public GadgetPreviewCompositionControl(OrderLine orderLine)
			: base(orderLine)
		{
		}

		#endregion

		public override int GetCurrentFlexyPage()
		{
			// Only one page is shown, so the flexy page is the current page number itself.
			return currentPageNumber;
		}

		/// <summary>
		/// currentPageNumber only takes in-range values, so this index is valid.
		/// </summary>
		public override OrderPage GetCurrentOrderPage()
		{
			OrderPageItem pageItem = pageItems[this.currentPageNumber];
			return pageItem.Page;
		}

		public override void MoveToFirstPage()
		{
			UpdatePage(0);
		}

		public override void MoveToLastPage()
		{
			UpdatePage(pageItems.Count - 1);
		}

		public override void MoveToNextPage()
		{
			// UpdatePage rejects targets outside the page range, so moving past either end leaves
			// the position unchanged.
			UpdatePage(currentPageNumber + 1);
		}

		public override void MoveToPreviousPage()
		{
			UpdatePage(currentPageNumber - 1);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Both template parts are required: the decorator receives the preview, and the grid's
			// actual size drives the rendering size.
			container = (Decorator)GetTemplateChild("PART_Container");
            gridContainer = (Grid)GetTemplateChild("PART_GridContainer"); 
		}

		protected override void ClearContent()
		{
			container.Child = null;
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();
			UpdateCurrentPageText();
		}

		protected override void OnPagePrepared(OrderPageItem pageItem, Dictionary<string, ImageSource> images)
		{
			pageItem.DeleteCache();
			pageItem.Images = images;
			FrameworkElement fe = pageItem.Element;

			int pageNumber;
			pageNumber = pageItems.IndexOf(pageItem);
			// Pages other than the shown one only receive their images; they render when navigated
			// to.
			if (pageNumber == this.currentPageNumber)
			{
				UpdatePage(pageNumber);
			}
		}

		protected override void UpdatePage(int pageNumber)
		{
			// Without a view navigator nothing is rendered and the position does not change. The
			// cached-page branch writes the current image reference into its view state.
			ViewNavigator<OrderViewState> inViewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
			if (inViewNavigator == null)
			{
				return;
			}

            // Before layout the grid's actual size is 0, which yields an empty inner size.
            Size controlSize = new Size(this.gridContainer.ActualWidth, this.gridContainer.ActualHeight);
			Size pageSize = orderLine.Product.GetPageSize(orderLine, pageNumber);
			Size innerSize = SizeUtils.GetInnerSize(pageSize, controlSize);

			bool mergeAllPages = orderLine.Product.MergeAllPages;
			// Merged mode renders every flexy page with a transparent background, wraps each in
			// the gadget element with its own index, and adds them all to one grid, so they
			// overlay one another.
			if (mergeAllPages)
			{
				Grid grid = new Grid();
				grid.Background = Brushes.Transparent;

				if (string.IsNullOrEmpty(orderLine.FlexyCompositionXml) == false)
				{
					FlexyComposition flexyComposition = orderLine.GetFlexyComposition();
					using (TemporaryContext context = new TemporaryContext())
					{
						int i = 0;
						foreach (FlexyPage flexyPage in flexyComposition.Pages)
						{
                            context.GetFile(null);
							FrameworkElement pageElement = flexyPage.RenderToPreviewElement(innerSize, Brushes.Transparent);
							FrameworkElement gadgetPageElement = orderLine.Product.GetGadgetPreviewElement(orderLine, pageElement, controlSize.Width, controlSize.Height, i++);
							grid.Children.Add(gadgetPageElement);
							grid.Width = innerSize.Width;
							grid.Height = innerSize.Height;
							gadgetPageElement.IsHitTestVisible = false;
						}
					}
				}

				grid.IsHitTestVisible = false;
				container.Child = new Viewbox() { Child = grid };
			}
			else
			{
				FrameworkElement pageElement = null;
				if (string.IsNullOrEmpty(orderLine.FlexyCompositionXml) == false)
				{
					FlexyComposition flexyComposition = orderLine.GetFlexyComposition();
					// An out-of-range flexy page returns before anything is shown or the position
					// is moved.
					if (pageNumber >= 0 && pageNumber < flexyComposition.Pages.Count)
					{
						FlexyPage flexyPage = flexyComposition.Pages[pageNumber];
						using (TemporaryContext context = new TemporaryContext())
						{
                            context.GetFile(null);
                            pageElement = flexyPage.RenderToPreviewElement(innerSize);
						}
					}
					else
					{
						return;
					}
				}
				else
				{
					if (pageNumber >= 0 && pageNumber < pageItems.Count)
					{
						OrderPageItem currentPageItem = pageItems[pageNumber];

						inViewNavigator.ViewState.CurrentGadgetPreviewCompositionFlexyImageRefId = currentPageItem.Page.OneImageFlexyImageRefId;

						// Set before the cache check so that a page still loading counts as
						// current, and OnPagePrepared re-renders it.
						this.currentPageNumber = pageNumber;
						if (currentPageItem.CachedElement == null)
						{
							// The placeholder goes straight into the container, and pageElement
							// stays null, so the gadget wrapping below is skipped.
							container.Child = GetLoadingPageElement();
						}
						else
						{
							pageElement = currentPageItem.CreateControl();
							pageElement.DataContext = currentPageItem;

							Canvas.SetTop(pageElement, 0d);
							Canvas.SetLeft(pageElement, 0d);
							pageElement.Width = innerSize.Width;
							pageElement.Height = innerSize.Height;
						}
					}
					else
					{
						return;
					}
				}

				if (pageElement != null)
				{
					pageElement.IsHitTestVisible = false;
					FrameworkElement gadgetPageElement = orderLine.Product.GetGadgetPreviewElement(orderLine, pageElement, controlSize.Width, controlSize.Height, pageNumber);
					container.Child = gadgetPageElement;
				}				
			}

			// In merged mode the number is only taken when it indexes a page item; in single mode
			// the earlier returns already rejected bad targets.
			if (!mergeAllPages || (pageNumber >= 0 && pageNumber < pageItems.Count))
			{
				this.currentPageNumber = pageNumber;
			}
			UpdateCurrentPageText();
		}
		
		/// <summary>
		/// Three equal star columns with the text in the middle one, so the scaled text fills the
		/// centre third of the width.
		/// </summary>
		private FrameworkElement GetLoadingPageElement()
		{
			Grid container = new Grid();
			container.HorizontalAlignment = HorizontalAlignment.Center;
			ColumnDefinition columndef1 = new ColumnDefinition();
			columndef1.Width = new GridLength(1, GridUnitType.Star);
			ColumnDefinition columndef2 = new ColumnDefinition();
			columndef2.Width = new GridLength(1, GridUnitType.Star);
			ColumnDefinition columndef3 = new ColumnDefinition();
			columndef3.Width = new GridLength(1, GridUnitType.Star);
			container.ColumnDefinitions.Add(columndef1);
			container.ColumnDefinitions.Add(columndef2);
			container.ColumnDefinitions.Add(columndef3);
			Viewbox viewContainer = new Viewbox()
			{
				Child = new TextBlock()
				{
					Text = LocManager.GetString("S_Texts_LoadingElement"),
					Foreground = Brushes.LightGray
				}
			};
			Grid.SetColumn(viewContainer, 1);
			container.Children.Add(viewContainer);
			return container;
		}

		/// <summary>
		/// The caption shows the one-based position and a total. The total is the flexy page count,
		/// or else the number of sorted pages marked IncludeInPreview. For example,
		/// currentPageNumber 0 with 5 such pages passes 1 and 5.
		/// </summary>
		private void UpdateCurrentPageText()
		{
			if (string.IsNullOrEmpty(orderLine.FlexyCompositionXml) == false)
			{
				FlexyComposition flexyComposition = orderLine.GetFlexyComposition();
				this.CurrentPageText = LocManager.GetString("S_Views_EasyPrintViewPagesControl_CurrentPages", currentPageNumber + 1, flexyComposition.Pages.Count);
				return;
			}

			int totalPages = orderLine.GetSortedPages().Where((x) => { return x.IncludeInPreview; }).Count();
			this.CurrentPageText = LocManager.GetString("S_Views_EasyPrintViewPagesControl_CurrentPages", currentPageNumber + 1, totalPages);
		}
	}
}
