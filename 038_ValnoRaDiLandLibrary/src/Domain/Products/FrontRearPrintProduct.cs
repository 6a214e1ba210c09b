/*
 * Defines a product that turns each image of an order line into a page of its own. It is filed
 * under the double-sided prints category and exposes DuplexPrintingFlipMode next to its
 * orientation. Each page's layout is stored as XAML, built either from a plain image control or
 * from the UI element of the image's frame. The default crop size comes from the output channel's
 * fixed minimum size or from the image's own size clamped to the channel, and it is then turned to
 * match the product's orientation. Any number of photos and pages is accepted, and a single
 * template page and one edit-photo action are offered.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ValnoRa.Base;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Jobs;
using System.IO;
using ValnoRa.DiLand.Library.Controls;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    [CreableType("S_Config_Products_FrontRearPrint_SingularName")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class FrontRearPrintProduct : CompositionProduct
    {
        public FrontRearPrintProduct(Session session)
            : base(session)
        {
        }

        [NonPersistent, Exportable, DomainField("S_Config_Products_Orientation", DomainFieldType.ProductOrientation)]
        public ProductOrientation Orientation
        {
            get { return GetCustomPropertyValue("Orientation", ProductOrientation.Horizontally); }
            set { SetCustomPropertyValue("Orientation", value); }
        }

        public override bool SupportsGraphics
        {
            get
            {
                return false;
            }
        }

        public override bool SupportsHotFolder
        {
            get
            {
                return false;
            }
        }

        public override bool CanChangeCropOrientation()
        {
            return false;
        }

        /// <summary>
        /// Pages are added in the order that GetImages returns the images, with one page per image.
        /// Each page keeps the image's quantity and crop flag.
        /// </summary>
        public override void CreatePages(OrderLine orderLine, int numberOfPages, IProductPageLayout fixedLayout, CompositionPreparationMode preparationMode)
        {
            foreach (OrderLineImage image in orderLine.GetImages())
            {
                UIElement uiElement = null;
                
                // An image without a frame gets a new image control, with a fresh GUID as its item
                // id and a reference to the image's global id.
                if (null == image.ProductFrame)
                {
                    uiElement = new PageImageControl()
                    {
                        ItemId = Guid.NewGuid().ToString(),
                        ImageRefId = Convert.ToString(image.GlobalUniqueId),
                        Stretch = image.ApplyCrop ? System.Windows.Media.Stretch.UniformToFill : System.Windows.Media.Stretch.Uniform,
                        SuggestedImageWidth = image.CropWidth != 0 ? image.CropWidth : image.Width,
                        SuggestedImageHeight = image.CropHeight != 0 ? image.CropHeight : image.Height,
                    };
                }
                else
                {
                    uiElement = image.ProductFrame.GetUIElement(image);
                }

                OrderPage orderPage = new OrderPage(this.Session)
                {
                    FileName = Path.ChangeExtension(image.Name, ".jpg"),
                    Layout = XamlUtils.ConvertObjectToString(uiElement), 
                    UniformToFill = image.ApplyCrop,
                    Quantity = image.Quantity,
                };

                orderLine.Pages.Add(orderPage);
            }
        }

        public override string GetCustomFields()
        {
            // Pairs Orientation with DuplexPrintingFlipMode, a property that is not declared in
            // this class.
            return "Orientation" + "+DuplexPrintingFlipMode";
        }

        public override Size GetDefaultCropSize(Size originalSize)
        {
            Size size;

            //check if the output size is variable or not
            if (false == DefaultOutputProfileChannel.IsVariable)
            {
                double addedWidth = MarginLeft + MarginRight;
                double addedHeight = MarginTop + MarginBottom;

                size = new Size(DefaultOutputProfileChannel.MinWidth - addedWidth, DefaultOutputProfileChannel.MinHeight - addedHeight);
            }
            else
            {
                //for now we use the original size when we have a custom size
                var w = MeasureUtils.ConvertPixelToPx(originalSize.Width, DefaultOutputProfileChannel.GetDpiX());
                // w and h hold the source size in output units.
                var h = MeasureUtils.ConvertPixelToPx(originalSize.Height, DefaultOutputProfileChannel.GetDpiY());
                // The converted size is kept within the channel's min and max bounds, with 0.05
                // passed as the tolerance.
                size  = SizeUtils.GetVariableSize(new Size(w, h), DefaultOutputProfileChannel.MinHeight, DefaultOutputProfileChannel.MaxHeight, DefaultOutputProfileChannel.MinWidth, DefaultOutputProfileChannel.MaxWidth, 0.05, true);
            }

            //check if the size must be oriented horizontally too
            if (ProductOrientation.Horizontally == this.Orientation)
            {
                if (size.Width < size.Height)
                {
                    size = SizeUtils.GetInvertedSize(size);
                }
            }
            else if (ProductOrientation.Vertically == this.Orientation)    //check if the size must be oriented vertically too
            {
                if (size.Width > size.Height)
                {
                    size = SizeUtils.GetInvertedSize(size);
                }
            }

            return size;
        }

        /// <summary>
        /// Same orientation rule as the crop size: the channel's maximum width and height are
        /// swapped only when the product's orientation differs from the output's.
        /// </summary>
        public override Size GetPageSize(OrderLine orderLine, int pagePosition)
        {
            bool isOutputVertical = DefaultOutputProfileChannel.IsVertical();
            bool isProductVertical = this.Orientation == ProductOrientation.Vertically;

            if (isOutputVertical != isProductVertical)
            {
                //we have different orientations, so we apply height to width
                return new Size(DefaultOutputProfileChannel.MaxHeight, DefaultOutputProfileChannel.MaxWidth);
            }
            else
            {
                //we have the same orientation, so we apply width to width
                return new Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);
            }
        }

        public override IEnumerable<ProductCompositionAction> GetProductCompositionActions()
        {
            yield return new ProductCompositionAction("S_Views_EditViewPages_EditPhoto", "EditPhoto", "ModifyPage");
        }

        public override Range<int> GetRangeOfAcceptedPhotos(OrderLineContext context)
        {
            return new Range<int>(1, int.MaxValue);
        }

        public override Range<Int32> GetRangeOfAvailablePagesPerOrderLine()
        {
            return new Range<int>(1, int.MaxValue);
        }

        /// <summary>
        /// Returns one template page whose layout group id is "*".
        /// </summary>
        public override TemplatePage[] GetTemplatePages()
        {
            return new TemplatePage[] { new TemplatePage() { LayoutGroupId = "*" } };
        }

        protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root)
        {
            return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.DoubleSidedPrints);
        }

        protected override string GetDefaultIconName()
        {
            return "Print.png";
        }

        protected override object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step)
        {
            return new GadgetPagesView();
        }
    }
}
