/*
 * Defines a 26-page spiral-bound wall calendar. Page 0 is the cover, carrying the year along its
 * bottom. Every even page after it (2 to 24) gets one month's calendar grid, which gives twelve
 * months. The odd pages carry photos, since SetTemplatePageProperties leaves the even pages
 * without images. Page and layout sizes come from the default channel's maximum dimensions,
 * swapped when the channel's orientation differs from the product's. Layout areas are reduced by
 * per-page paddings and by the spiral binding strip, with all millimetre settings converted to
 * pixels through their companion properties.
 */
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy;
using System;
using System.Windows;
using System.Windows.Media;

namespace ValnoRa.DiLand.Library.Domain.Products
{
	[CreableType("S_Config_Products_DalvoVikDoublePageCalendar_SingularName")]
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class DalvoVikDoublePageCalendarProduct : CompositionProduct
	{
		public DalvoVikDoublePageCalendarProduct(Session session)
			: base(session)
		{
		}

		public override bool IsDynamicCalendar
		{
			get { return true; }
		}

		[DomainField("S_Config_Products_Orientation", DomainFieldType.ProductOrientation)]
		[NonPersistent]
		[Exportable]
		public ProductOrientation Orientation
		{
			get { return GetCustomPropertyValue<ProductOrientation>("Orientation", ProductOrientation.Horizontally); }
			set { SetCustomPropertyValue<ProductOrientation>("Orientation", value); }
		}

		[NonPersistent]
		[Exportable]
		public double PagePaddingBottomInMm
		{
			get { return GetCustomPropertyValue<double>("PagePaddingBottomInMm", 0d); }
			set { SetCustomPropertyValue("PagePaddingBottomInMm", value); }
		}

		/// <summary>
		/// This and the other unsuffixed properties are pixel equivalents of the stored millimetre
		/// values and are recomputed on every read.
		/// </summary>
		public double PagePaddingBottom { get { return PagePaddingBottomInMm.ConvertMmToPx(); } }

		[NonPersistent]
		[Exportable]
		public double PagePaddingLeftInMm
		{
			get { return GetCustomPropertyValue<double>("PagePaddingLeftInMm", 0d); }
			set { SetCustomPropertyValue("PagePaddingLeftInMm", value); }
		}

		public double PagePaddingLeft { get { return PagePaddingLeftInMm.ConvertMmToPx(); } }

		[NonPersistent]
		[Exportable]
		public double PagePaddingRightInMm
		{
			get { return GetCustomPropertyValue<double>("PagePaddingRightInMm", 0d); }
			set { SetCustomPropertyValue("PagePaddingRightInMm", value); }
		}

		public double PagePaddingRight { get { return PagePaddingRightInMm.ConvertMmToPx(); } }

		[NonPersistent]
		[Exportable]
		public double PagePaddingTopInMm
		{
			get { return GetCustomPropertyValue<double>("PagePaddingTopInMm", 0d); }
			set { SetCustomPropertyValue("PagePaddingTopInMm", value); }
		}

		public double PagePaddingTop { get { return PagePaddingTopInMm.ConvertMmToPx(); } }

		[NonPersistent]
		[Exportable]
		public double SpiralBindingSizeInMm
		{
			get { return GetCustomPropertyValue<double>("SpiralBindingSizeInMm", 0d); }
			set { SetCustomPropertyValue("SpiralBindingSizeInMm", value); }
		}

		public double SpiralBindingSize { get { return SpiralBindingSizeInMm.ConvertMmToPx(); } }

		public override bool SupportsHotFolder
		{
			get { return false; }
		}

		public override bool SupportsIDPhotoCardGraphicThemes
		{
			get { return false; }
		}

		public override bool SupportsMargins
		{
			get { return false; }
		}

		public override bool SupportsDalvoVikDefaultLayouts
		{
			get { return false; }
		}

		public override bool SupportsDalvoVikFlexyGraphics
		{
			// With the fixed 26-page range below, this evaluates to false unless the range is
			// changed.
			get { return GetRangeOfAvailablePagesPerOrderLine().Minimum == 1; }
		}

		public override bool SupportsDalvoVikFlexyLayoutMode
		{
			get { return true; }
		}

		public override bool SupportsPricesPerImage
		{
			get { return true; }
		}

		public override bool SupportsPricesPerOrderLine
		{
			get { return true; }
		}

		public override bool SupportsPricesPerPage
		{
			get { return false; }
		}

		/// <summary>
		/// This stores the same orientation the getter already falls back to, so the value is
		/// persisted explicitly.
		/// </summary>
		public override void AfterConstruction()
		{
			base.AfterConstruction();

			Orientation = ProductOrientation.Horizontally;
		}

		public override bool CanChangeCropOrientation()
		{
			return true;
		}

		public override bool CanChangeFitOrFill()
		{
			return false;
		}

		public override int ConvertCurrentFlexyPageToSpread(int currentFlexyPage)
		{
			return currentFlexyPage;
		}

		public override bool DuplexOnLongEdge(Size size)
		{
			// A landscape page, with width greater than height, is duplexed on its long edge.
			return size.Width > size.Height;
		}

		public override string GetCustomFields()
		{
			return "Orientation+SpiralBindingSizeInMm,PagePaddingTopInMm+PagePaddingBottomInMm+PagePaddingLeftInMm+PagePaddingRightInMm,ProductCultures,CalendarRegions,MinNoOfProductionPages";
		}

		public override Size GetDefaultCropSize(Size originalSize)
		{
			return originalSize;
		}

		public override Size GetPageSize(OrderLine orderLine, int pagePosition)
		{
			return GetDalvoVikPageSize(pagePosition);
		}

		public override string GetPrintToolFields()
		{
			return "Visible";
		}

		public override ProductFlexyLayoutMode GetProductFlexyLayoutMode()
		{
			return ProductFlexyLayoutMode.DalvoVikFlexy;
		}

		public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
		{
			// The range is fixed at exactly 26 pages: the cover, twelve month pages and thirteen
			// photo pages.
			return new Range<int>(26, 26);
		}

		protected override void ApplyDefaultItemsOnComposition(OrderLine orderLine, FlexyComposition composition)
		{
			int monthStart = orderLine.CalendarMonth;
			int yearStart = orderLine.CalendarYear;

			foreach (FlexyPage page in composition.Pages)
			{
				if (page.IsDummy)
					continue;

				// The position is the index in the full page list, dummy pages included, so
				// dummies still count toward the even/odd split.
				int pagePosition = composition.Pages.IndexOf(page);

				// The margin is 5% of the page width, truncated to an integer; a 2000-pixel-wide
				// page gets 100.
				int margin = (int)(page.Width * 0.05);

				if (pagePosition == 0)
				{
					FlexyText textYear = new FlexyText(page, null)
					{
						Value = yearStart.ToString(),
						Foreground = Brushes.Gray,
						Width = page.Width - margin * 2,
						Height = page.Height / 8,
						X = margin,
						Y = page.Height / 8 * 7 - margin
					};

					page.Items.Add(textYear);
				}
				else if (pagePosition % 2 == 0)
				{
					// The month rectangle is always computed from the page-0 size, not from this
					// page's own size. It is then shrunk by the margin on every side.
					Size pageSize = GetDalvoVikPageSize(0);
					var r = GetLayoutArea(pagePosition, (int)pageSize.Width, (int)pageSize.Height).ToWindowsRect();
					r.Inflate(-margin, -margin);

					FlexyMonth monthCalendar = new FlexyMonth(page, null)
					{
						X = (int)r.X,
						Y = (int)r.Y,
						Width = (int)r.Width,
						Height = (int)r.Height,
						Month = monthStart,
						Year = yearStart,
						Region = orderLine.CalendarRegion,
						Culture = orderLine.ProductCulture,
						MonthsPerPage = 1,
						IsHitTestVisible = false
					};

					page.Items.Add(monthCalendar);

					// The month rolls over after December, so starting at month 11 gives 11, 12,
					// then 1 of the following year.
					monthStart++;
					if (monthStart == 13)
					{
						monthStart = 1;
						yearStart++;
					}
				}
			}
		}

		protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root)
		{
			return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.Calendars);
		}

		protected override string GetDefaultIconName()
		{
			return "WallCalendars.png";
		}

		protected override FlexyRect GetLayoutArea(int page, double width, double height)
		{
			FlexyRect area = new FlexyRect(0, 0, width, height);

			// On the cover, the area excludes the bottom strip used by the year text. For a
			// 2000×1600 page the margin is 100, and the height becomes 1600/8*7 − 200 = 1200.
			if (page == 0)
			{
				var pageSize = GetDalvoVikPageSize(0);
				Rect rect = new Rect(new Point(0, 0), pageSize);
				var margin = (int)(rect.Width * 0.05);
				area = new FlexyRect(0, 0, (int)rect.Width, (int)rect.Height / 8 * 7 - margin * 2);
			}
			else
			{
				area.Inflate(PagePaddingLeft, PagePaddingTop, PagePaddingRight, PagePaddingBottom);
			}

			// The binding strip comes off the top of even pages, by moving Y down and reducing the
			// height, and off the bottom of odd pages. The strip size is truncated to whole
			// pixels.
			if (SpiralBindingSize > 0)
			{
				bool isEven = page % 2 == 0;

				if (isEven)
				{
					area.Y += (int)SpiralBindingSize;
					area.Height -= (int)SpiralBindingSize;
				}
				else
				{
					area.Height -= (int)SpiralBindingSize;
				}
			}

			return area;
		}

		protected override DalvoVikLayoutType GetDalvoVikLayoutType(int page)
		{
			return DalvoVikLayoutType.FlexyBookPage;
		}

		protected override Size GetDalvoVikPageSize(int pagePosition, OrderLine orderLine = null)
		{
			bool isChannelVertical = DefaultOutputProfileChannel.IsVertical();
			bool isProductVertical = Orientation == ProductOrientation.Vertically;

			// The maximum dimensions are swapped when the channel orientation and the product
			// orientation disagree. For example, a channel that is not vertical, with maximum size
			// 3000×2000, on a vertical product gives a 2000×3000 page.
			if (isChannelVertical != isProductVertical)
			{
				return new Size(DefaultOutputProfileChannel.MaxHeight, DefaultOutputProfileChannel.MaxWidth);
			}
			else
			{
				return new Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);
			}
		}

		protected override object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step)
		{
			return new GadgetPagesView();
		}

		protected override void SetTemplatePageProperties(TemplatePage tPage, int page)
		{
			// The even pages after the cover hold the month grids, so their templates get no
			// images.
			if (page > 0 && page % 2 == 0)
			{
				tPage.Images = PageImagesFillType.Empty;
			}
		}
	}
}
