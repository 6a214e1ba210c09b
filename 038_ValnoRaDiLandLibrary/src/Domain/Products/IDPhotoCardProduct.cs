/*
 * Models an ID-photo card product whose page size comes from the default output profile channel.
 * GetDalvoVikPageSize takes the channel's maximum width and height and swaps them when the
 * channel's orientation differs from the product's Orientation. That size drives the template
 * pages, the page-creation job, the check on which graphics fit, and through that check whether
 * the product is visible at all. A duplex channel adds a second page, a two-page spread and one
 * more accepted photo. Orientation is a custom property that is set to Horizontally when the
 * product is constructed.
 */
namespace ValnoRa.DiLand.Library.Domain.Products
{
	using System.Linq;
	using ValnoRa.Base;
	using static ValnoRa.Base.Lang;
	using ValnoRa.Base.Jobs;
	using ValnoRa.ZenmeNix.Flexy;
	using ValnoRa.DiLand.Library.Domain;
	using ValnoRa.DiLand.Library.Jobs;
	using System.Windows;
	using DevExpress.Xpo;
	using System.Collections.Generic;

	[CreableType("S_Config_Products_IDPhotoCardProduct_SingularName"), MapInheritance(MapInheritanceType.ParentTable)]
	public class IDPhotoCardProduct : CompositionProduct
	{
		public IDPhotoCardProduct(Session session) : base(session) { }

		/// <summary>
		/// A missing default channel counts as simplex. This flag sets the page count, the accepted
		/// photo count, the spreads and the template pages below.
		/// </summary>
		public override bool IsDuplex
		{
			get { return DefaultOutputProfileChannel != null && DefaultOutputProfileChannel.IsDuplex; }
		}

		public override bool ComputedVisible
		{
			get
			{
				Settings settings = Settings.GetSettings(this.Session);
				ICollection<IDPhotoCardGraphic> graphics = settings.DefaultIDPhotoCardGraphicsPresentationCategory.GetAllChildrenByType<IDPhotoCardGraphic>(false);

				// The product is hidden unless at least one graphic in the default ID-photo card
				// category passes AcceptIDPhotoCardGraphic. Only then does the base visibility
				// rule apply.
				if (!graphics.Any(x => this.AcceptIDPhotoCardGraphic(x)))
					return false;

				return base.ComputedVisible;
			}
		}

		[NonPersistent]
		[DomainField("S_Config_Products_Orientation", DomainFieldType.ProductOrientation), Exportable]
		public ProductOrientation Orientation
		{
			// Stored as a custom property rather than a column, and read as Horizontally when it
			// is unset.
			get { return this.GetCustomPropertyValue("Orientation", ProductOrientation.Horizontally); }
			set { this.SetCustomPropertyValue("Orientation", value); }
		}

		public override bool SupportsIDPhotoCardGraphic
		{
			get { return true; }
		}

		public override bool SupportsQuickBookThemes
		{
			get { return false; }
		}

		public override bool SupportsSortPages
		{
			get { return false; }
		}

		public override bool UsePageSize
		{
			get { return true; }
		}

		public override bool AcceptIDPhotoCardGraphic(IDPhotoCardGraphic graphic)
		{
			// Compares against page 0's size. Both must be landscape or both portrait, and their
			// ratios must agree within 0.05. For example, a 1000x600 page accepts a 500x300
			// graphic but rejects a 600x1000 one on orientation.
			Size prodSize = this.GetDalvoVikPageSize(0);
			Size graphSize = new Size(graphic.Width, graphic.Height);

			return
				SizeUtils.HaveSameOrientations(prodSize, graphSize) &&
				SizeUtils.HasSameRatio(prodSize, graphSize, 0.05);
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();

			// Writes the value explicitly, so a new product stores Horizontally instead of relying
			// on the getter's default.
			this.Orientation = ProductOrientation.Horizontally;
		}

		public override bool CanChangeCropOrientation()
		{
			return false;
		}

		public override bool CanChangeFitOrFill()
		{
			return false;
		}

		public override Job GetCreatePagesJob(OrderLine orderLine, int numberOfPages, IProductPageLayout fixedLayout, CompositionPreparationMode compositionMode)
		{
			// The range always has equal bounds (1 or 2), so its minimum is the exact page count.
			// Page 0's size is used because all pages share one size.
			Range<int> range = this.GetRangeOfAvailablePagesPerOrderLine();
			Size lanrenexPageSize = this.GetDalvoVikPageSize(pagePosition: 0, orderLine: orderLine);

			return new PrepareIDPhotoCardProductOrderPagesJob(
				this,
				orderLine,
				range.Minimum,
				lanrenexPageSize.Width,
				lanrenexPageSize.Height);
		}

		public override string GetCustomFields()
		{
			return "Orientation,MinimumQuantity+QuantityIncrementationStep";
		}

		public override Size GetDefaultCropSize(Size originalSize)
		{
			// default size is smallest

			OutputProfileChannel chan = this.DefaultOutputProfileChannel;
			// The crop starts from the channel's minimum size, shaped to 3:2 for horizontal cards
			// and 2:3 otherwise. originalSize is not used.
			Size minSize = new Size(chan.MinWidth, chan.MinHeight);
			Size ratio32 = new Size(3, 2);
			Size ratio23 = new Size(2, 3);

			if (this.Orientation == ProductOrientation.Horizontally)
				return SizeUtils.GetAdjustedSize(minSize, ratio32);
			else
				return SizeUtils.GetAdjustedSize(minSize, ratio23);
		}

		public override DuplexPrintingFlipMode GetDuplexPrintingFlipMode(OrderLine orderLine)
		{
			// Depends only on Orientation: horizontal cards flip on the short edge and vertical
			// cards on the long edge.
			if (this.Orientation == ProductOrientation.Horizontally)
				return DuplexPrintingFlipMode.OnShortEdge;
			else
				return DuplexPrintingFlipMode.OnLongEdge;
		}

		public override PresentationCategory GetIDPhotoCardPresentationCategory()
		{
			Settings settings = Settings.GetSettings(this.Session);
			return settings.DefaultIDPhotoCardGraphicsPresentationCategory;
		}

		public override Size GetPageSize(OrderLine orderLine, int pagePosition)
		{
			return GetDalvoVikPageSize(pagePosition);
		}

		public override Range<int> GetRangeOfAcceptedPhotos(OrderLineContext context)
		{
			// The photo count is exact rather than a range: one photo per user-photo frame of the
			// chosen graphic (1 when no graphic is set), plus one when duplex. For example, two
			// user-photo frames on a duplex card give 3..3.
			int n = 1;

			if (context.IDPhotoCardGraphic != null)
			{
				IDPhotoCardGraphicInfo info = context.IDPhotoCardGraphic.GetIDPhotoCardGraphicInfo();
				n = info.Frames.Count(x => x.IsUserPhoto);
			}

			int v = this.IsDuplex ? 1 : 0;
			int tot = n + v;

			return new Range<int>(tot, tot);
		}

		public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
		{
			// Two pages when duplex and one otherwise, with equal bounds.
			int n = this.IsDuplex ? 2 : 1;
			return new Range<int>(n, n);
		}

		public override List<SpreadInfo> GetSpreads(OrderLine orderLine, FlexyComposition composition)
		{
			if (this.IsDuplex)
			{
				// In duplex mode, pages 0 and 1 form a single spread with a localized label.
				List<SpreadInfo> spreads = new List<SpreadInfo>();

				string prodSpreadDesc = LocManager.GetString("S_Config_Products_Spreads_Product");
				spreads.Add(new SpreadInfo(prodSpreadDesc, new List<int> { 0, 1 }));

				return spreads;
			}
			else
			{
				return base.GetSpreads(orderLine, composition);
			}
		}

		public override TemplatePage[] GetTemplatePages()
		{
			List<TemplatePage> pages = new List<TemplatePage>();

			// The second page reuses this size, so both sides match.
			Size pageSize = this.GetDalvoVikPageSize(pagePosition: 0);

			// first page

			pages.Add(new TemplatePage
			{
				Name = "Pagina",
				Width = pageSize.Width,
				Height = pageSize.Height,
				IsVariable = false,
				DalvoVikLayoutType = DalvoVikLayoutType.FlexyBookPage,
				DalvoVikBackgroundType = DalvoVikBackgroundType.FlexyBookPage
			});

			if (this.IsDuplex)
			{
				// second page

				pages.Add(new TemplatePage
				{
					Name = "Pagina",
					Width = pageSize.Width,
					Height = pageSize.Height,
					IsVariable = false,
					DalvoVikLayoutType = DalvoVikLayoutType.FlexyBookPage,
					DalvoVikBackgroundType = DalvoVikBackgroundType.FlexyBookPage
				});
			}

			foreach (TemplatePage page in pages)
			{
				// A zero width marks an unset area. The layout area then covers the whole page,
				// and the background area gets one extra unit in each dimension.
				FlexyRect r = page.LayoutArea;
				if (r.Width == 0)
				{
					page.LayoutArea = new FlexyRect(0, 0, page.Width, page.Height);
				}

				r = page.BackgroundArea;
				if (r.Width == 0)
				{
					page.BackgroundArea = new FlexyRect(0, 0, page.Width + 1, page.Height + 1);
				}

				// The layouts provider is looked up by the layout area's size, truncated to int.
				page.LayoutsProvider = GetFlexyLayoutsProviderBySize((int)page.LayoutArea.Width, (int)page.LayoutArea.Height);
			}

			return pages.ToArray();
		}

		public override bool ShowGadgetPreviewBackground(OrderLine orderLine)
		{
			return false;
		}

		protected override PresentationCategory GetDefaultAutoCategory(
			PresentationCategory root)
		{
			return root.GetOrCreateChildrenSpecialPresentationCategory(
				SpecialPresentationCategory.IDPhotoCardsGraphics);
		}

		protected override string GetDefaultIconName()
		{
			return this.Orientation == ProductOrientation.Horizontally ?
				"IDPhotoCardsGraphicsH.png" :
				"IDPhotoCardsGraphicsV.png";
		}

		protected override DalvoVikLayoutType GetDalvoVikLayoutType(int page)
		{
			return DalvoVikLayoutType.FlexyBookPage;
		}

		protected override Size GetDalvoVikPageSize(int pagePosition, OrderLine orderLine = null)
		{
			// pagePosition and orderLine are ignored. For example, a channel with maximum 1000x600
			// that is not vertical, on a Vertically product, gives a mismatch and returns
			// 600x1000.
			bool isVert = this.DefaultOutputProfileChannel.IsVertical();
			bool wantsVert = (this.Orientation == ProductOrientation.Vertically);

			if (isVert != wantsVert)
			{
				return new Size(
					this.DefaultOutputProfileChannel.MaxHeight,
					this.DefaultOutputProfileChannel.MaxWidth);
			}
			else
			{
				return new Size(
					this.DefaultOutputProfileChannel.MaxWidth,
					this.DefaultOutputProfileChannel.MaxHeight);
			}
		}

		protected override string GetDalvoVikWizardName()
		{
			return "photogcwizard";
		}

		protected override object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step)
		{
			return new GadgetPagesView();
		}
	}
}
