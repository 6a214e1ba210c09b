/*
 * Models a gadget product with one page per photo, where NumberOfPages (valid from 1 to 13, set to
 * 1 on new objects) fixes both the accepted photo count and the pages per order line. CreatePages
 * turns each order line image, in Position order, into an OrderPage. The page layout is either a
 * serialized PageImageControl or the UI element of the image's product frame. Sizes come from the
 * default output profile channel: page size is its maximum, and the default crop size depends on
 * whether the channel is variable. Gift position data is only given for cropped, framed images
 * outside creative design mode.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Xps.Packaging;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.Utils;
using System.Windows.Xps;

namespace ValnoRa.DiLand.Library.Domain.Products {
	[CreableType("S_Config_Products_MultiPageGadget_SingularName")]
	[MapInheritance(MapInheritanceType.OwnTable)]
	public class MultiPageGadgetProduct : CompositionProduct {

		public MultiPageGadgetProduct(Session session) : base(session) {
		}

		[NonPersistent, DomainField("S_Config_Products_MultiPageGadget_NumberOfPages", DomainFieldType.Integer), Exportable]
		public int NumberOfPages {
			get {
				// Unset reads as 0, which fails validation; AfterConstruction sets 1 on new
				// objects.
				return GetCustomPropertyValue("NumberOfPages", 0);
			}
			set {
				SetCustomPropertyValue("NumberOfPages", value);
			}
		}

		public override bool SupportsColors {
			get {
				return false;
			}
		}

		public override bool SupportsFrames {
			get {
				return false;
			}
		}

		public override bool SupportsGadgetProductPage {
			get {
				return false;
			}
		}

		public override bool SupportsGraphics {
			get {
				return false;
			}
		}

		public override bool SupportsHotFolder {
			get {
				return false;
			}
		}

		public override bool SupportsMultiPageGadgetThemes {
			get {
				return true;
			}
		}

		public override bool SupportsSizes {
			get {
				return false;
			}
		}

		public override bool SupportsTexts {
			get {
				return true;
			}
		}

		public override void AfterConstruction() {
			base.AfterConstruction();
			NumberOfPages = 1;
		}

		public override void CreatePages(OrderLine orderLine, int numberOfPages, IProductPageLayout fixedLayout, CompositionPreparationMode preparationMode) {
			// Sorts a copy, so orderLine.Images keeps its own order. Ascending Position means the
			// image at Position 0 becomes Page1.jpg with page Position 0.
			List<OrderLineImage> orderByPosition = new List<OrderLineImage>(orderLine.Images);
			orderByPosition.Sort((a, b) => {
				return a.Position - b.Position;
			});
			int pos = 0;
			foreach (var item in orderByPosition) {
				// pageCount is 1-based and only names the file; the page Position stays 0-based.
				int pageCount = pos + 1;

				UIElement element = null;

				// Without a product frame the page shows the bare image. Crop applied gives
				// UniformToFill, otherwise Uniform. A zero crop dimension falls back to the full
				// image dimension: CropWidth 0 with Width 3000 suggests 3000.
				if (item.ProductFrame == null) {

					element = new PageImageControl() {
						ItemId = Guid.NewGuid().ToString(),
						ImageRefId = Convert.ToString(item.GlobalUniqueId),
						Stretch = item.ApplyCrop ? System.Windows.Media.Stretch.UniformToFill : System.Windows.Media.Stretch.Uniform,
						SuggestedImageWidth = item.CropWidth == 0?item.Width:item.CropWidth,
						SuggestedImageHeight = item.CropHeight == 0 ? item.Height : item.CropHeight

					};
				} else {

					element = item.ProductFrame.GetUIElement(item);
				}
				// The element is stored as a XAML string, and texts, quantity and the image key
				// are copied from the source image, so each page maps back to one image.
				var page = new OrderPage(Session) {
					FileName = "Page" + pageCount + ".jpg",
					Layout = XamlUtils.ConvertObjectToString(element),
					UniformToFill = item.ApplyCrop,
					Position = pos,
					Texts = item.Texts,
					SingleOrderLineImageKeyInThisPage = item.FlexyImageRefId,
					Quantity = item.Quantity
				};
				orderLine.Pages.Add(page);
				pos++;
			}
		}

		public override string GetCustomFields() {
			return "NumberOfPages";
		}

		public override Size GetDefaultCropSize(Size originalSize) {
			// A fixed-size channel gives its minimum size minus the margins: MinWidth 1000 with 20
			// left and 20 right gives 960. A variable channel converts the original size at the
			// channel DPI and fits it between the channel's minimum and maximum.
			if (!DefaultOutputProfileChannel.IsVariable) {
				double marginsInPixelsX = MarginLeft + MarginRight;
				double marginsInPixelsY = MarginTop + MarginBottom;

				return new Size(DefaultOutputProfileChannel.MinWidth - marginsInPixelsX, DefaultOutputProfileChannel.MinHeight - marginsInPixelsY);
			}

			var originalSizeInPx = new Size(
													MeasureUtils.ConvertPixelToPx(originalSize.Width, DefaultOutputProfileChannel.GetDpiX()),
													MeasureUtils.ConvertPixelToPx(originalSize.Height, DefaultOutputProfileChannel.GetDpiY()));


			return SizeUtils.GetVariableSize(originalSizeInPx, DefaultOutputProfileChannel.MinHeight, DefaultOutputProfileChannel.MaxHeight, DefaultOutputProfileChannel.MinWidth, DefaultOutputProfileChannel.MaxWidth, 0.05, true);
		}

		public override GiftPositionData GetGiftPositionData(OrderLine orderLine, int page) {


			// Returns data only when the design is not creative and the page's image exists, is
			// cropped and has a product frame; every other case returns null.
			if (DesignMode == ProductDesignMode.Creative) {
				return null;
			}

			OrderLineImage image = orderLine.GetImageByPagePosition(page);

			if (image == null) {

				return null;
			}

			if (!image.ApplyCrop) {
				return null;
			}

			if (image.ProductFrame != null) {

				return GetProductFrameGiftPositionData(orderLine, page);
			}
			return null;
		}

		public override Size GetPageSize(OrderLine orderLine, int pagePosition) {
			// Every page gets the channel's maximum size, whatever its position.
			var size = new Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);
			return size;
		}

		public override IEnumerable<ProductCompositionAction> GetProductCompositionActions() {
			yield return new ProductCompositionAction("S_Views_EditViewPages_EditPhoto", "EditPhoto", "ModifyPage");
			if (HasMultiPageGadgetThemes) {
				yield return new ProductCompositionAction("S_Views_EditViewPages_ChangeProductFrame", "ChangeMultiPageGadgetProductTheme", "Edge");
			}
		}

		public override Range<int> GetRangeOfAcceptedPhotos(OrderLineContext context) {
			// One photo per page, matching CreatePages, which makes one page per image.
			return new Range<int>(NumberOfPages, NumberOfPages);
		}

		public override Range<int> GetRangeOfAvailablePagesPerOrderLine() {
			return new Range<int>(NumberOfPages, NumberOfPages);
		}

		public override TemplatePage[] GetTemplatePages() {
			return new[] {new TemplatePage() {
				LayoutGroupId = "*"
			}};
		}

		public override bool ShowGadgetPreviewBackground(OrderLine orderLine) {
			return true;
		}

		protected override void AddValidationErrors(Action<string> add) {
			base.AddValidationErrors(add);
			// The bounds are inclusive: 1 and 13 pass, while 0 or 14 adds the error key.
			if (NumberOfPages < 1 || NumberOfPages > 13) {
				add.Invoke("S_Config_Products_MultiPageGadget_Errors_NumberOfPages");
			}
		}

		protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root) {
			return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.Gadgets);
		}

		protected override object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step) {
			return new GadgetPagesView();
		}
	}
}
