/*
 * Models a folded photo book whose page count, opening, orientation and page mode are custom
 * properties that drive sizing and layout. The element size comes from the default output channel
 * and a 3:2 or 2:3 ratio, and page size is that size or half of it in double-page modes.
 * CreatePagesFromFlexy turns a Flexy composition into order pages whose FlexyLayoutXml places one
 * or two source pages, using an imposition sequence or a fixed four-page stack. GetSpreads builds
 * the editor's spreads to match, and AddValidationErrors enforces page-count multiples and
 * margins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.ZenmeNix.Flexy;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain.Products
{
	[CreableType("S_Config_Products_FoldedBook_SingularName")]
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class FoldedBookProduct : CompositionProduct
	{
		public FoldedBookProduct(Session session)
			: base(session)
		{
		}

		/// <summary>
		/// Stored as a custom property, so an unset value reads as 0, and AfterConstruction sets 4
		/// on new objects. GetRangeOfAvailablePagesPerOrderLine allows exactly this many pages per
		/// order line.
		/// </summary>
		[NonPersistent]
		[DomainField("S_Texts_NumberOfPages", DomainFieldType.Integer)]
		[Exportable]
		public int NumberOfPages
		{
			get
			{
				return GetCustomPropertyValue("NumberOfPages", 0);
			}
			set
			{
				SetCustomPropertyValue("NumberOfPages", value);
			}
		}

		/// <summary>
		/// Horizontally pairs pages side by side in layouts and spreads, while Vertically stacks
		/// them and gives one spread per page.
		/// </summary>
		[NonPersistent]
    	[DomainField("S_Config_Products_OpeningOrientation", DomainFieldType.ProductOrientation)]
    	[Exportable]
    	public ProductOrientation Opening
    	{
    		get
    		{
    			return GetCustomPropertyValue("Opening", ProductOrientation.Horizontally);
    		}
    		set
    		{
    			SetCustomPropertyValue("Opening", value);
    		}
    	}

		[NonPersistent]
		[DomainField("S_Config_Products_Orientation", DomainFieldType.ProductOrientation)]
		[Exportable]
		public ProductOrientation Orientation
		{
			get
			{
				return GetCustomPropertyValue("Orientation", ProductOrientation.Horizontally);
			}
			set
			{
				SetCustomPropertyValue("Orientation", value);
			}
		}

		/// <summary>
		/// SinglePage keeps the full element size per page and the base Flexy conversion.
		/// DoublePageV and DoublePageW halve the size and choose the pairing order in
		/// GetDoublePagesSequence.
		/// </summary>
		[NonPersistent]
		[DomainField("S_Config_Products_FoldedBook_PageMode", DomainFieldType.FoldedBookProductPageMode)]
		[Exportable]
		public FoldedBookProductPageMode PageMode
		{
			get
			{
				return GetCustomPropertyValue("PageMode", FoldedBookProductPageMode.SinglePage);
			}
			set
			{
				SetCustomPropertyValue("PageMode", value);
			}
		}

		public override bool SupportsMargins
		{
			get
			{
				return false;
			}
		}

		public override bool SupportsPricesPerPage
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Both internal dimensions come from the workflow returned by GetDalvoVikWorkflow, and
		/// GetBookControlSize lays two such pages side by side.
		/// </summary>
		private double InternalPageHeight
		{
			get
			{
				return GetDalvoVikWorkflow().DimH;
			}
		}

		private double InternalPageWidth
		{
			get
			{
				return GetDalvoVikWorkflow().DimW;
			}
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
			// These defaults pass validation, since 4 pages in SinglePage mode is a positive
			// multiple of 2.
			PageMode = FoldedBookProductPageMode.SinglePage;
			Orientation = ProductOrientation.Horizontally;
			Opening = ProductOrientation.Horizontally;
			NumberOfPages = 4;
		}

		public override bool CanChangeCropOrientation()
		{
			return true;
		}

		public override bool CanChangeFitOrFill()
		{
			return false;
		}

		public override bool SupportsFlexy { get { return true; } }

		public override List<OrderPage> CreatePagesFromFlexy(FlexyComposition composition)
		{
			List<OrderPage> pages = new List<OrderPage>();

			if (Opening == ProductOrientation.Horizontally) //div in page verticali sul dorso
			{
				if (PageMode == FoldedBookProductPageMode.SinglePage)
					return base.CreatePagesFromFlexy(composition);

				// Indices are dequeued two at a time. For example, DoublePageV with 8 pages gives
				// the pairs (7,0), (1,6), (5,2) and (3,4).
				var sequence = GetDoublePagesSequence(composition.Pages.Count);

				int position = 0;
				while (sequence.Count > 0)
				{
					int leftPageIndex = sequence.Dequeue();
					int rightPageIndex = sequence.Dequeue();

					var left = composition.Pages[leftPageIndex];
					var right = composition.Pages[rightPageIndex];

					// Each output page takes the left page's size and holds a horizontal Flow that
					// names both pages by their index in composition.Pages.
					var page = CreateOrderPage(position++, (int)left.Width, (int)left.Height);
				
					var flow = new XElement("Flow");
					flow.Add(new XAttribute("Orientation", "Horizontal"));
					flow.Add(new XElement("Page", new XAttribute("Id", composition.Pages.IndexOf(left))));
					flow.Add(new XElement("Page", new XAttribute("Id", composition.Pages.IndexOf(right))));
					page.FlexyLayoutXml = flow.ToString();
					pages.Add(page);
				}
			}
			else //div in page orizzotali sul dorso
			{
				// Vertical opening always yields two output pages sized like the first composition
				// page, built from composition indices 0 to 3.
				var singlePage = composition.Pages.First();

				//FRONTA, IN ALTO LA PAGINA FORNITA + QUELLA SOTTO
				var frontPart = CreateOrderPage(0, (int)singlePage.Width, (int)singlePage.Height);

				var flow1 = new XElement("Flow");
				flow1.Add(new XAttribute("Orientation", "Vertical"));
				// The front stacks page 3, turned 180 degrees, above page 0, and the back at
				// position 1 stacks page 1 above page 2.
				flow1.Add(new XElement("Page", new XAttribute("Id", 3), new XAttribute("Angle", 180)));
				flow1.Add(new XElement("Page", new XAttribute("Id", 0)));
				frontPart.FlexyLayoutXml = flow1.ToString();
				pages.Add(frontPart);

				//RETRO, IN BASSO LA PAGINA FORNITA + QUELLA SOTTO
				var backPart = CreateOrderPage(1, (int)singlePage.Width, (int)singlePage.Height);

				var flow2 = new XElement("Flow");
				flow2.Add(new XAttribute("Orientation", "Vertical"));
				flow2.Add(new XElement("Page", new XAttribute("Id", 1)));
				flow2.Add(new XElement("Page", new XAttribute("Id", 2)));
				backPart.FlexyLayoutXml = flow2.ToString();
				pages.Add(backPart);
			}
			return pages;
		}

		public override Size GetBookControlSize()
		{
			return new Size(InternalPageWidth * 2, InternalPageHeight);
		}

		public override string GetCustomFields()
		{
			return "Orientation,NumberOfPages,PageMode";
		}

		public override Size GetDefaultCropSize(Size originalSize)
		{
			return originalSize;
		}

		public override DuplexPrintingFlipMode GetDuplexPrintingFlipMode(OrderLine orderLine)
		{
			// Horizontal orientation flips on the short edge and vertical on the long edge; the
			// order line is not consulted.
			if (Orientation == ProductOrientation.Horizontally)
				return DuplexPrintingFlipMode.OnShortEdge;
			else
				return DuplexPrintingFlipMode.OnLongEdge;
		}

		public override Size GetElementSize()
		{
			// Starts from the default output channel's maximum size and passes it to
			// SizeUtils.GetAdjustedSize with a 3:2 ratio, or 2:3 when Orientation is Vertically.
			var sizeRatio = new Size(3, 2);

			if (Orientation == ProductOrientation.Vertically)
				sizeRatio = new Size(2, 3);

			var baseSize = new Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);
			baseSize = SizeUtils.GetAdjustedSize(baseSize, sizeRatio);
			return baseSize;
		}

		public override FrameworkElement GetFixedElementByBookPosition(OrderLine orderLine, int position)
		{
			return null;
		}

		public Thickness GetInternalBookPagePadding()
		{
			return new Thickness(0);
		}

		public override FrameworkElement GetOverlayElementByPagePosition(OrderLine orderLine, int position)
		{
			int totalPages = GetTotalBookPages(orderLine);

			// Positions 0 and totalPages - 1 get no overlay.
			if (position == 0 || position == totalPages - 1)
				return null;

			// Odd positions get a half-opacity gradient that reaches black over the last 5% toward
			// the right edge, and even positions mirror it over the first 5% at the left. With 8
			// pages, position 1 shades right and position 2 shades left.
			if (position % 2 == 1)
			{
				var brush = new LinearGradientBrush
					{
						StartPoint = new Point(-0.005, 0.5), 
						EndPoint = new Point(0.999, 0.5),
						Opacity = 0.50
					};
				brush.GradientStops.Add(new GradientStop(WindowsUtils.ConvertStringToColor("#00FEFEE9"), 0.95));
				brush.GradientStops.Add(new GradientStop(WindowsUtils.ConvertStringToColor("#FF000000"), 1));
				return new Grid { Background = brush };
			}
			else
			{
				var brush = new LinearGradientBrush
				{
					StartPoint = new Point(-0.005, 0.5),
					EndPoint = new Point(0.999, 0.5),
					Opacity = 0.50
				};
				brush.GradientStops.Add(new GradientStop(WindowsUtils.ConvertStringToColor("#00FEFEE9"), 0.05));
				brush.GradientStops.Add(new GradientStop(WindowsUtils.ConvertStringToColor("#FF000000"), 0));
				return new Grid { Background = brush };
			}
		}

		public override Rect GetPageRectByBookPagePosition(OrderLine orderLine, int position)
		{
			var pages = orderLine.GetSortedPages();

			var leftSize = GetPageSize(orderLine, 0);
			var rightSize = GetPageSize(orderLine, 1);

			// Returns a rectangle at the origin sized like page position 1, the same for every
			// position.
			return new Rect(0, 0, rightSize.Width, rightSize.Height);
		}

		public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
		{
			return new Range<int>(NumberOfPages, NumberOfPages);
		}

		public override List<SpreadInfo> GetSpreads(OrderLine orderLine, FlexyComposition composition)
		{
			var spreads = new List<SpreadInfo>();

			// Page 0 becomes the front spread, the pages after it are paired, and the last page is
			// the rear. With 8 pages that gives front [0], "2-3 / 8" [1,2], "4-5 / 8" [3,4], "6-7
			// / 8" [5,6] and rear [7].
			if (Opening == ProductOrientation.Horizontally)
			{
				//div in page verticali sul dorso
				Queue<int> sequence = new Queue<int>();
				for (int i = 0; i < NumberOfPages; i++)
				{
					sequence.Enqueue(i);
				}

				spreads.Add(new SpreadInfo("S_Config_Products_FoldedCard_Spreads_Front", new List<int> { sequence.Dequeue() }));

				int pair = 0;
				// The loop stops with one index left for the rear, which needs an even count of at
				// least 2. Labels are one-based, so indices 1 and 2 show as 2-3.
				while (sequence.Count > 1)
				{
					pair++;

					string displayName = "{0}-{1} / {2}";
					spreads.Add(new SpreadInfo(string.Format(displayName, pair * 2, pair * 2 + 1, NumberOfPages), new List<int> { sequence.Dequeue(), sequence.Dequeue() }));
				}

				spreads.Add(new SpreadInfo("S_Config_Products_FoldedCard_Spreads_Rear", new List<int> { sequence.Dequeue() }));
			}
			else
			{
				//div in page orizzotali sul dorso
				for (int i = 0; i < NumberOfPages; i++)
				{
					// Each page gets its own spread, labelled one-based, e.g. "1 / 8".
					spreads.Add(new SpreadInfo(String.Format("{0} / {1}", i + 1, NumberOfPages), new List<int> { i }));
				}
			}

			return spreads;
		}

		protected override void AddValidationErrors(Action<string> add)
		{
			base.AddValidationErrors(add);

			// Double-page modes need a positive multiple of 4 and SinglePage a positive multiple
			// of 2. For example, 6 pages in DoublePageV fail because 6 % 4 = 2, and 0 fails the
			// lower bound.
			int multiple = 4;

			if (PageMode == FoldedBookProductPageMode.SinglePage)
				multiple = 2;

			if (NumberOfPages < multiple || (NumberOfPages % multiple != 0))
				add(LocManager.GetString("S_Config_Products_FoldedBook_Errors_NumberOfPagesMulN", multiple));

			var pageSize = GetDalvoVikPageSize(0);

			// Margins must not be negative and must leave positive width and height inside the
			// first page's size.
			if ((pageSize.Width - MarginLeft - MarginRight <= 0 || pageSize.Height - MarginTop - MarginBottom <= 0)
				|| (MarginLeft < 0 || MarginRight < 0 || MarginTop < 0 || MarginBottom < 0))
					add("S_Config_Products_Errors_Margins");
		}

		protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root)
		{
			return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.PhotoBooks);
		}

		protected override string GetDefaultIconName()
		{
			// Four pages always get the card icon. Otherwise, sides that differ by under 5 units
			// count as square, and a wider page picks the H icon while a taller one picks the V
			// icon.
			if (NumberOfPages == 4)
				return "DoubleSidedCards.png";

			var pageSize = GetDalvoVikPageSize(0);

			if (Math.Abs(pageSize.Width - pageSize.Height) < 5)
				return "PhotoCollection.png";
			else
			{
				if (pageSize.Width > pageSize.Height)
					return "PhotoCollectionH.png";

				return "PhotoCollectionV.png";
			}
		}

		protected override Size GetDalvoVikPageSize(int pagePosition, OrderLine orderLine = null)
		{
			var size = GetElementSize();

			// For example, a 1500 by 1000 element gives 1500 by 1000 in SinglePage. In double-page
			// modes it gives 750 by 1000 with horizontal opening and 1500 by 500 with vertical
			// opening.
			if (PageMode == FoldedBookProductPageMode.SinglePage)
				return new Size(size.Width, size.Height);

			if (Opening == ProductOrientation.Horizontally)
				return new Size(size.Width / 2, size.Height);
			else
				return new Size(size.Width, size.Height / 2);
		}

		protected override string GetDalvoVikWizardName()
		{
			return "photogcwizard";
		}

		private OrderPage CreateOrderPage(int position, int width, int height)
		{
			var orderPage = new OrderPage(Session);
			// The position is padded to four digits, so 7 becomes 0007.jpg. The layout is a blank
			// white canvas of the given size inside a Viewbox, stored as XAML text.
			orderPage.FileName = position.ToString("0000") + ".jpg";
			orderPage.Position = position;

			var canvas = new Canvas { Background = Brushes.White, Width = width, Height = height };
			var viewBox = new Viewbox { Child = canvas };

			orderPage.Layout = XamlUtils.ConvertObjectToString(viewBox);
			return orderPage;
		}

		private Queue<int> GetDoublePagesSequence(int pageCount)
		{
			var list = new List<int>();

			// Pairs run from the outside in, alternating which end comes first; with 8 pages the
			// order is 7,0,1,6,5,2,3,4.
			if (PageMode == FoldedBookProductPageMode.DoublePageV)
			{
				bool check = true;

				for (int i = 0; i < pageCount / 2; i++)
				{
					if (check)
					{
						list.Add(pageCount - i - 1);
						list.Add(i);
					}
					else
					{
						list.Add(i);
						list.Add(pageCount - i - 1);
					}

					check = !check;
				}
			}
			else if (PageMode == FoldedBookProductPageMode.DoublePageW)
			{
				// Each group of four is handled on its own, giving 3,0,1,2 then 7,4,5,6 for 8
				// pages, in line with the multiple of 4 that validation asks in double-page modes.
				// SinglePage adds nothing and gives an empty queue.
				for (int i = 0; i < pageCount; i += 4)
				{
					list.Add(i + 3);
					list.Add(i);
					list.Add(i + 1);
					list.Add(i + 2);
				}
			}

			return new Queue<int>(list);
		}
	}
}
