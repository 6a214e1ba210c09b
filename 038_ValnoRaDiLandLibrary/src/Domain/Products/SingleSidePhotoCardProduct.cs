/*
 * Defines a photo card with a single printed side, holding exactly one page per order line. The
 * page is sized from the default output channel's maximum dimensions, swapped when the chosen
 * Orientation differs from the channel's own. Orientation is a custom property rather than a
 * mapped column. It drives the page size, the margin check and which ID photo card graphics are
 * accepted. On duplex channels the card prints with a blank rear, and page sorting is switched
 * off. The private helpers at the end slice a rendered page into a cell or into box face brushes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpo;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Controls;
using System;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    /// <summary>
    /// Mapped into the parent table, and Orientation, being NonPersistent, goes through the custom
    /// property accessors instead of a column.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("S_Config_Products_SingleSidePhotoCard_SingularName")]
    public class SingleSidePhotoCardProduct : CompositionProduct
    {
        public SingleSidePhotoCardProduct(Session session)
            : base(session)
        {
        }

        [Exportable]
        [DomainField("S_Config_Products_Orientation", DomainFieldType.ProductOrientation)]
        [NonPersistent]
        public ProductOrientation Orientation
        {
            // Horizontally is the default handed to the lookup. The key matches the name in
            // GetCustomFields.
            get { return GetCustomPropertyValue("Orientation", ProductOrientation.Horizontally); }
            set { SetCustomPropertyValue("Orientation", value); }
        }

        #region OVERRIDES
        /// <summary>
        /// Accepts a graphic only when it has the same orientation as the page at position 0 and
        /// the same ratio within the 0.03 tolerance. For example, a 1800 by 1200 page accepts a 900
        /// by 600 graphic but not a 600 by 900 one.
        /// </summary>
        public override bool AcceptIDPhotoCardGraphic(IDPhotoCardGraphic graphic)
        {

            Size productPageSize = GetDalvoVikPageSize(0);
            Size graphicSize = new Size(graphic.Width, graphic.Height);

            return SizeUtils.HaveSameOrientations(productPageSize, graphicSize) &&
                   SizeUtils.HasSameRatio(productPageSize, graphicSize, 0.03);
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Writes the default through the setter, so a new product holds an explicit value.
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

        public override string GetCustomFields()
        {
            return "Orientation,MinimumQuantity+QuantityIncrementationStep";
        }

        public override Size GetDefaultCropSize(Size originalSize)
        {
            return originalSize;
        }

        public override Size GetPageSize(OrderLine orderLine, int pagePosition)
        {
            // The order line is ignored, and the size depends only on Orientation and the channel.
            return GetDalvoVikPageSize(pagePosition);
        }

        public override IEnumerable<ProductCompositionAction> GetProductCompositionActions()
        {
            yield return new ProductCompositionAction("S_Views_EditViewPages_EditPhoto",
                                                      "EditPhoto", "ModifyPage");
            yield return new ProductCompositionAction("S_Views_EditViewPages_ChangePhoto",
                                                      "ChangePhoto", "ChangeVis");
            // The frame action appears only when the product has frames.
            if (HasFrames)
            {
                yield return new ProductCompositionAction("S_Views_EditViewPages_ChangeProductFrame",
                                                          "ChangeProductFrame", "Edge");
            }
        }

        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            // Exactly one page per order line.
            return new Range<int>(1, 1);
        }

        public override string GetSelectPhotosInitialMessage()
        {
            // Only the fixed values 1 and 8 fill the message, and no accepted-photo range is
            // added.
            return LocManager.GetString("S_Views_SelectPhotos_InitialMessage_SelectRangeOfPhotos_SingleSidePhotoCardProduct", 1, 8);
        }

        public override PresentationCategory GetThemePresentationCategoryByProductType()
        {
            // The theme category is read from the session's Settings object, not from the product
            // itself.
            Settings settings = Settings.GetSettings(Session);

            return settings.SingleSidePhotoCardThemePresentationCategory;
        }

        public override bool ShowGadgetPreviewBackground(OrderLine orderLine)
        {
            return false;
        }

        #endregion
        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);

            // Starts from the channel's maximum size and passes it through GetAdjustedSize, with a
            // 2-by-1 reference when horizontal and 1-by-2 otherwise.
            var maxProductSize = new Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);
            maxProductSize = (Orientation == ProductOrientation.Horizontally) ? maxProductSize.GetAdjustedSize(new Size(2, 1)) : maxProductSize.GetAdjustedSize(new Size(1, 2));

            // Fails when the horizontal margins use up the whole adjusted width, when the vertical
            // ones use up the height, or when any margin is negative. For example, a height of 500
            // with top 300 and bottom 200 leaves 0 and adds the error.
            if (maxProductSize.Width - MarginLeft - MarginRight <= 0 ||
                maxProductSize.Height - MarginTop - MarginBottom <= 0 ||
                MarginLeft < 0 || MarginRight < 0 || MarginTop < 0 || MarginBottom < 0)
            {
                add("S_Config_Products_Errors_Margins");
            }
        }

        protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root)
        {
            return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.GreetingCards).GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.SingleSideCards);
        }

        protected override DalvoVikLayoutType GetDalvoVikLayoutType(int page)
        {
            return DalvoVikLayoutType.FlexyBookPage;
        }

        protected override string GetDefaultIconName()
        {
            return "SingleSideCards.png";
        }

        protected override Size GetDalvoVikPageSize(int pagePosition, OrderLine orderLine = null)
        {
            // Swaps width and height when IsVertical disagrees with the requested orientation. For
            // example, a 1800 by 1200 channel that is not vertical, with Orientation Vertically,
            // yields 1200 by 1800.
            bool isOutputVertical = DefaultOutputProfileChannel.IsVertical();
            bool isRequiredVertical = (Orientation == ProductOrientation.Vertically);
            if (isOutputVertical != isRequiredVertical)
            {
                return new Size(DefaultOutputProfileChannel.MaxHeight, DefaultOutputProfileChannel.MaxWidth);
            }
            return new Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);
        }

        protected override string GetDalvoVikWizardName()
        {
            return "photogcwizard";
        }

        public override bool UsePageSize
        {
            get { return true; }
        }

        public override bool PrintWithBlankRearOnDuplexChannels
        {
            get
            {
                // On duplex channels the single side is printed with an empty back.
                return true;
            }
        }

        protected override object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step)
        {
            return new GadgetPagesView();
        }

        public override bool SupportsSortPages
        {
            get
            {
                // Sorting is off, matching the one-page range above.
                return false;
            }
        }

        public override bool SupportsDalvoVikDefaultLayouts
        {
            get { return false; }
        }

        public override bool SupportsAutoMinQuantityAndIncrement
        {
            // Follows the default output channel's flag rather than a fixed value.
            get { return DefaultOutputProfileChannel.SupportsAutoMinQuantityAndIncrement; }
        }

        private double BorderSize
        {
            // Edge trimmed from each side of the page before it is divided into cells.
            get { return 1; }
        }

        /// <summary>
        /// Returns a clipped Canvas showing one cell of the trimmed page divided into rowsToUse by
        /// columnsToUse. The UniformToFill page brush fills a Grid the size of the whole page.
        /// </summary>
        private FrameworkElement GetSingleCanvasElementByRowAndColumn(FrameworkElement pageElement, int row, int column, int rowsToUse, int columnsToUse)
        {
            VisualBrush pageVb = new VisualBrush(pageElement) { Stretch = Stretch.UniformToFill };

            Rect pageRect = new Rect(BorderSize, BorderSize, pageElement.Width - BorderSize * 2, pageElement.Height - BorderSize * 2);

            double singleWidth = pageRect.Width / columnsToUse;
            double singleHeight = pageRect.Height / rowsToUse;


            var gridWrapper = new Grid { Width = pageElement.Width, Height = pageElement.Height, Background = pageVb, ClipToBounds = false };
            var controlElement = new Canvas { Width = singleWidth, Height = singleHeight, ClipToBounds = true };

            // Negative offsets shift the page so the chosen cell lands at the Canvas origin. For
            // example, a 202 by 402 page with 4 rows and 2 columns gives 100 by 100 cells, and row
            // 2, column 1 sets Top to -201 and Left to -101.
            Canvas.SetTop(gridWrapper, -1 * ((singleHeight * row) + pageRect.Top));
            Canvas.SetLeft(gridWrapper, -1 * ((singleWidth * column) + pageRect.Left));
            controlElement.Children.Add(gridWrapper);
            return controlElement;
        }

        /// <summary>
        /// Builds brushes for a box of depth 1 around one cell. The page is inset by 1, and
        /// cuboidRect widens the cell by 1 on each side so the four edge strips sit just outside
        /// the front face.
        /// </summary>
        private Cuboid3DInfo GetSingleCuboid3DInfo(OrderLine orderLine, FrameworkElement pageElement, int row, int column, int rowsToUse, int columnsToUse)
        {
            int correction = 1;
            Rect pageRect = new Rect(correction, correction, pageElement.Width - (correction * 2), pageElement.Height - (correction * 2));


            double imageWidth = pageRect.Width / columnsToUse;
            double imageHeight = pageRect.Height / rowsToUse;

            // For example, a 102 by 202 page with two rows and one column gives 100 by 100 cells,
            // and row 1 puts cuboidRect at (0,100), sized 102 by 102.
            var cuboidRect = new Rect(pageRect.X + column * imageWidth - correction, pageRect.Y + row * imageHeight - correction, imageWidth + 2 * correction, imageHeight + 2 * correction);

            var front = GetSingle3DCuboidFace(pageElement, cuboidRect, correction, correction, imageWidth, imageHeight);
            var top = GetSingle3DCuboidFace(pageElement, cuboidRect, correction, 0, imageWidth, correction);
            var left = GetSingle3DCuboidFace(pageElement, cuboidRect, 0, correction, correction, imageHeight);
            var right = GetSingle3DCuboidFace(pageElement, cuboidRect, imageWidth + correction, correction, correction, imageHeight);
            // The bottom strip alone is turned by -180 degrees about its centre. The back face is
            // plain white.
            var bot = GetSingle3DCuboidFace(pageElement, cuboidRect, correction, imageHeight + correction, imageWidth, correction, -180);

            return new Cuboid3DInfo
            {
                Front = front,
                Top = top,
                Left = left,
                Right = right,
                Bottom = bot,
                Back = Brushes.White,
                Width = imageWidth,
                Height = imageHeight,
                Depth = correction
            };
        }

        /// <summary>
        /// Shows the width-by-height window of the page starting at baseRect's corner plus the
        /// offset, by placing a page-sized, page-painted Grid at negative coordinates inside a
        /// clipped Canvas and wrapping that Canvas in a Fill brush.
        /// </summary>
        private Brush GetSingle3DCuboidFace(FrameworkElement pageElement, Rect baseRect, double offsetX, double offsetY, double width, double height, int angle = 0)
        {
            VisualBrush pageVb = new VisualBrush(pageElement) { Stretch = Stretch.Fill };

            var gridWrapper = new Grid { Width = pageElement.Width, Height = pageElement.Height, Background = pageVb, ClipToBounds = false };
            var controlElement = new Canvas { Width = width, Height = height, ClipToBounds = true };

            Canvas.SetTop(gridWrapper, -1 * (baseRect.Y + offsetY));
            Canvas.SetLeft(gridWrapper, -1 * (baseRect.X + offsetX));

            if (angle != 0)
            {
                controlElement.RenderTransform = new RotateTransform(angle);
                controlElement.RenderTransformOrigin = new Point(0.5, 0.5);
            }

            controlElement.Children.Add(gridWrapper);
            return new VisualBrush(controlElement) { Stretch = Stretch.Fill };
        }


    }

}
