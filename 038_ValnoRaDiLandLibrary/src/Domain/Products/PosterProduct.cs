/*
 * Defines a single-page poster with an orientation and a configurable minimum and maximum number
 * of accepted photos. Its page size is the default channel's maximum size, swapped to match the
 * product orientation. When the paper media type is perforated, the poster is shown only if the
 * settings offer a perforated theme with ID photo card graphics. An order line that carries such a
 * graphic has its pages built by a dedicated job instead of the base composition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain.Products
{
	[CreableType("S_Config_Products_Poster_SingularName")]
	[MapInheritance(MapInheritanceType.ParentTable)]
	public class PosterProduct : CompositionProduct
	{
		public PosterProduct(Session session)
			: base(session)
		{
		}

		/// <summary>
		/// Printed on a perforated paper.
		/// </summary>
		public override bool IsPerforated
		{
			// Exactly three media types count as perforated.
			get { return PaperMediaType == PaperMediaType.Perfo1 || PaperMediaType == PaperMediaType.Perfo2 || PaperMediaType == PaperMediaType.Perfo3; }
		}

		public override bool ComputedVisible
		{
			get
			{
				// A perforated poster is hidden unless the perforated theme category for its media
				// type exists and contains at least one QuickBookTheme with ID photo card
				// graphics. Otherwise the base visibility applies.
				if (IsPerforated)
				{
					var settings = Settings.GetSettings(Session);
					var perforatedQuickBookThemePresentationCategory = settings.GetPerforatedQuickBookThemePresentationCategory(PaperMediaType);
					
					var hasIDPhotoCardGraphic = perforatedQuickBookThemePresentationCategory != null && perforatedQuickBookThemePresentationCategory.GetAllChildrenByType<QuickBookTheme>(false).Any(x => x.HasIDPhotoCardGraphics);

					if (!hasIDPhotoCardGraphic) return false;
				}

				return base.ComputedVisible;
			}
		}

		public override bool DefaultCreativeLayoutForOnePhotoIsBorderless
		{
			get { return true; }
		}

		[DomainField("S_Config_Products_MaxNoOfAcceptedPhotos", DomainFieldType.Integer)]
		[NonPersistent]
		[Exportable]
		public int MaxNoOfAcceptedPhotos
		{
			// The getter clamps the stored value to at least 1, so a stored value of 0 or below
			// reads as 1; the same applies to the minimum.
			get { return Math.Max(1, GetCustomPropertyValue<int>("MaxNoOfAcceptedPhotos")); }
			set { SetCustomPropertyValue<int>("MaxNoOfAcceptedPhotos", value); }
		}

		[DomainField("S_Config_Products_MinNoOfAcceptedPhotos", DomainFieldType.Integer)]
		[NonPersistent]
		[Exportable]
		public int MinNoOfAcceptedPhotos
		{
			get { return Math.Max(1, GetCustomPropertyValue<int>("MinNoOfAcceptedPhotos")); }
			set { SetCustomPropertyValue<int>("MinNoOfAcceptedPhotos", value); }
		}

		[DomainField("S_Config_Products_Orientation", DomainFieldType.ProductOrientation)]
		[NonPersistent]
		[Exportable]
		public ProductOrientation Orientation
		{
			get { return GetCustomPropertyValue<ProductOrientation>("Orientation", ProductOrientation.Horizontally); }
			set { SetCustomPropertyValue<ProductOrientation>("Orientation", value); }
		}

		public override bool SupportsDalvoVikDefaultLayouts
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
			var channelSize = GetDalvoVikPageSize(0);
			Size graphicPixelSize = new Size(graphic.Width, graphic.Height);

			// A graphic is accepted only when its orientation matches the page-0 size and its
			// aspect ratio lies within the 0.05 tolerance passed to HasSameRatio.
			return SizeUtils.HaveSameOrientations(channelSize, graphicPixelSize) && SizeUtils.HasSameRatio(channelSize, graphicPixelSize, 0.05);
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();

			// A new poster defaults to vertical and accepts 1 to 50 photos.
			Orientation = ProductOrientation.Vertically;
			MinNoOfAcceptedPhotos = 1;
			MaxNoOfAcceptedPhotos = 50;
		}

		public override bool CanChangeCropOrientation()
		{
			return true;
		}

		public override bool CanChangeFitOrFill()
		{
			return false;
		}

		public override void CreatePages(OrderLine orderLine, int numberOfPages, IProductPageLayout fixedLayout, CompositionPreparationMode compositionMode)
		{
			// For a perforated poster with an ID photo card graphic, the pages are built at the
			// page-0 size by the dedicated job, and the requested page count and layout are not
			// used.
			if (IsPerforated && orderLine.IDPhotoCardGraphic != null)
			{
				var channelSize = GetDalvoVikPageSize(0, orderLine);

				// Use specific job for the perforated idphotocard product
				PreparePerforatedCollageProductOrderPagesJob job = new PreparePerforatedCollageProductOrderPagesJob(this, orderLine, channelSize.Width, channelSize.Height);
				job.Execute();
			}
			else
			{
				base.CreatePages(orderLine, numberOfPages, fixedLayout, compositionMode);
			}
		}

		public override string GetCustomFields()
		{
			return "Orientation,MinNoOfAcceptedPhotos,MaxNoOfAcceptedPhotos,SafeMarginInMm";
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
			return "Name,DefaultOutputProfileChannel+Visible,ProductPaperTypes+Icon,ProductCode,BarcodeType+Ean,GS1DataMatrix240,MinNoOfAcceptedPhotos,MaxNoOfAcceptedPhotos";
		}

		public override IEnumerable<ProductCompositionAction> GetProductCompositionActions()
		{
			yield return new ProductCompositionAction("S_Views_EditViewPages_EditPhoto", "EditPhoto", "ModifyPage");
			yield return new ProductCompositionAction("S_Views_EditViewPages_ChangePhoto", "ChangePhoto", "ChangeVis");
		}

		public override Range<int> GetRangeOfAcceptedPhotos(OrderLineContext context)
		{
			// When the context has ID photo card graphics, the base range applies and the
			// configured limits are ignored.
			if (context.HasIDPhotoCardGraphics)
			{
				return base.GetRangeOfAcceptedPhotos(context);
			}

			// Otherwise the configured limits form the range; a minimum of 2 and a maximum of 30
			// give 2..30.
			var min = MinNoOfAcceptedPhotos;
			var max = MaxNoOfAcceptedPhotos;

			if (min < 1) min = 1;
			if (max < 1) max = 50;

			return new Range<int>(min, max);
		}

		public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
		{
			// A poster always has exactly one page per order line.
			return new Range<int>(1, 1);
		}

		public override bool ShowGadgetPreviewBackground(OrderLine orderLine)
		{
			return false;
		}

		protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root)
		{
			return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.Posters);
		}

		protected override string GetDefaultIconName()
		{
			if (Orientation == ProductOrientation.Horizontally)
				return "PosterH.png";

			return "Posters.png";
		}

		protected override Size GetDalvoVikPageSize(int pagePosition, OrderLine orderLine = null)
		{
			bool isChannelVertical = DefaultOutputProfileChannel.IsVertical();
			bool isProductVertical = Orientation == ProductOrientation.Vertically;

			// The same swap rule applies as for the calendar: the channel's maximum width and
			// height trade places when the channel and product orientations differ.
			if (isChannelVertical != isProductVertical)
			{
				return new Size(DefaultOutputProfileChannel.MaxHeight, DefaultOutputProfileChannel.MaxWidth);
			}
			else
			{
				return new Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);
			}
		}

		protected override string GetDalvoVikWizardName()
		{
			return "photocreativeforexwizard";
		}

		protected override object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step)
		{
			return new GadgetPagesView();
		}
	}
}
