/*
 * Defines a photo card printed on both sides. Each order line holds exactly two pages, shown
 * together as one spread. Both pages get the same size, taken from the default output channel's
 * maximum dimensions and swapped when the chosen Orientation differs from the channel's own.
 * Orientation is kept as a custom property rather than a mapped column. It drives the page size,
 * the duplex flip edge and the margin check. The private helpers at the end cut a grid cell, or
 * the faces of a thin box, out of a rendered page element.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpo;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.Library.Controls;
using System;


namespace ValnoRa.DiLand.Library.Domain.Products
{
    /// <summary>
    /// Mapped into the parent table, so this type has no table of its own, and Orientation, being
    /// NonPersistent, is held through the custom property accessors instead.
    /// </summary>
    [MapInheritance(MapInheritanceType.ParentTable)]
    [CreableType("S_Config_Products_DoubleSidePhotoCard_SingularName")]
    public class DoubleSidePhotoCardProduct : CompositionProduct
    {
        public DoubleSidePhotoCardProduct(Session session)
            : base(session)
        {
        }

        [Exportable]
        [DomainField("S_Config_Products_Orientation", DomainFieldType.ProductOrientation)]
        [NonPersistent]
        public ProductOrientation Orientation
        {
            // Horizontally is handed to the lookup as the default value, and the key string is the
            // same name listed in GetCustomFields.
            get { return GetCustomPropertyValue("Orientation", ProductOrientation.Horizontally); }
            set { SetCustomPropertyValue("Orientation", value); }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Writes the default through the setter, so a new product carries an explicit
            // Orientation value and does not rely only on the getter's default.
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

        public override DuplexPrintingFlipMode GetDuplexPrintingFlipMode(OrderLine orderLine)
        {
            // Horizontal cards flip on the short edge. Any other orientation flips on the long
            // edge.
            if (Orientation == ProductOrientation.Horizontally)
                return DuplexPrintingFlipMode.OnShortEdge;
            return DuplexPrintingFlipMode.OnLongEdge;
        }

        public override Size GetPageSize(OrderLine orderLine, int pagePosition)
        {
            // The order line is ignored, so every page position gets the same size from
            // GetDalvoVikPageSize.
            return GetDalvoVikPageSize(pagePosition);
        }

        public override IEnumerable<ProductCompositionAction> GetProductCompositionActions()
        {
            yield return new ProductCompositionAction("S_Views_EditViewPages_EditPhoto",
                                                      "EditPhoto", "ModifyPage");
            yield return new ProductCompositionAction("S_Views_EditViewPages_ChangePhoto",
                                                      "ChangePhoto", "ChangeVis");
            // The frame action is offered only when the product has frames.
            if (HasFrames)
            {
                yield return new ProductCompositionAction("S_Views_EditViewPages_ChangeProductFrame",
                                                          "ChangeProductFrame", "Edge");
            }
        }

        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            // Exactly two pages per order line, which matches the single spread of indexes 0 and 1
            // built in GetSpreads.
            return new Range<int>(2, 2);
        }

        public override string GetSelectPhotosInitialMessage()
        {
            // Null is passed as the order line. The accepted range's minimum and maximum fill the
            // message after the fixed values 1 and 8.
            Range<int> acceptedPhotos = GetRangeOfAcceptedPhotos(null);

            return LocManager.GetString("S_Views_SelectPhotos_InitialMessage_SelectRangeOfPhotos_DoubleSidePhotoCardProduct", 1, 8, acceptedPhotos.Minimum, acceptedPhotos.Maximum);
        }

        public override List<SpreadInfo> GetSpreads(OrderLine orderLine, FlexyComposition composition)
        {
            var spreads = new List<SpreadInfo>();

            string tcSpread = LocManager.GetString("S_Config_Products_Spreads_Product");

            // A single spread holds both page indexes under the localized product label.
            spreads.Add(new SpreadInfo(tcSpread, new List<int> { 0, 1 }));

            return spreads;
        }

        public override bool ShowGadgetPreviewBackground(OrderLine orderLine)
        {
            return false;
        }

        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);

            // Starts from the channel's maximum size and passes it through GetAdjustedSize, with a
            // 2-by-1 reference for horizontal cards and 1-by-2 for vertical ones.
            var maxProductSize = new Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);
            maxProductSize = (Orientation == ProductOrientation.Horizontally) ? maxProductSize.GetAdjustedSize(new Size(2, 1)) : maxProductSize.GetAdjustedSize(new Size(1, 2));

            // Adds the margin error when left plus right margins use up the whole adjusted width,
            // when top plus bottom use up the whole height, or when any margin is negative. For
            // example, a width of 1000 with margins 600 and 400 leaves 0 and fails.
            if (maxProductSize.Width - MarginLeft - MarginRight <= 0 ||
                maxProductSize.Height - MarginTop - MarginBottom <= 0 ||
                MarginLeft < 0 || MarginRight < 0 || MarginTop < 0 || MarginBottom < 0)
            {
                add("S_Config_Products_Errors_Margins");
            }
        }

        protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root)
        {
            return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.GreetingCards).GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.DoubleSidedCards);
        }

        protected override string GetDefaultIconName()
        {
            return "DoubleSidedCards.png";
        }

        protected override DalvoVikLayoutType GetDalvoVikLayoutType(int page)
        {
            return DalvoVikLayoutType.FlexyBookPage;
        }

        protected override Size GetDalvoVikPageSize(int pagePosition, OrderLine orderLine = null)
        {
            // Swaps the channel's maximum width and height when IsVertical and the requested
            // orientation disagree. For example, a 1800 by 1200 channel that is not vertical, with
            // Orientation Vertically, gives 1200 by 1800.
            bool isOutputVertical = DefaultOutputProfileChannel.IsVertical();
            bool isRequiredVertical = (Orientation == ProductOrientation.Vertically);
            if (isOutputVertical != isRequiredVertical)
            {
                return new System.Windows.Size(DefaultOutputProfileChannel.MaxHeight, DefaultOutputProfileChannel.MaxWidth);
            }
            return new System.Windows.Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);
        }

        protected override string GetDalvoVikWizardName()
        {
            return "photogcwizard";
        }

        public override bool UsePageSize
        {
            get { return true; }
        }

        protected override object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step)
        {
            return new GadgetPagesView();
        }

        public override bool SupportsDalvoVikDefaultLayouts
        {
            get { return false; }
        }

        public override bool SupportsAutoMinQuantityAndIncrement
        {
            get { return true; }
        }

        /// <summary>
        /// Edge trimmed from every side of the page before it is split into cells.
        /// </summary>
        private double BorderSize
        {
            get { return 1; }
        }

        /// <summary>
        /// Returns a clipped Canvas, one cell in size, showing one cell of the page after the page
        /// is trimmed by BorderSize and divided into rowsToUse by columnsToUse cells.
        /// </summary>
        private FrameworkElement GetSingleCanvasElementByRowAndColumn(FrameworkElement pageElement, int row, int column, int rowsToUse, int columnsToUse)
        {
            VisualBrush pageVb = new VisualBrush(pageElement) { Stretch = Stretch.UniformToFill };

            Rect pageRect = new Rect(BorderSize, BorderSize, pageElement.Width - BorderSize * 2, pageElement.Height - BorderSize * 2);

            double singleWidth = pageRect.Width / columnsToUse;
            double singleHeight = pageRect.Height / rowsToUse;


            var gridWrapper = new Grid { Width = pageElement.Width, Height = pageElement.Height, Background = pageVb, ClipToBounds = false };
            var controlElement = new Canvas { Width = singleWidth, Height = singleHeight, ClipToBounds = true };
            
            // Moves the page-sized Grid up and left by the cell's offset so only that cell shows
            // through the clip. For example, a 302 by 202 page with 2 rows and 3 columns gives 100
            // by 100 cells, and row 1, column 2 sets Top to -101 and Left to -201.
            Canvas.SetTop(gridWrapper, -1 * ((singleHeight * row) + pageRect.Top));
            Canvas.SetLeft(gridWrapper, -1 * ((singleWidth * column) + pageRect.Left));
            controlElement.Children.Add(gridWrapper);
            return controlElement;
        }

        /// <summary>
        /// Splits one cell into brushes for a box of depth 1. The page is inset by 1, the cell size
        /// is the inset size over the column and row counts, and cuboidRect widens the cell by 1 on
        /// every side so the edge faces can come from the strips around it.
        /// </summary>
        private Cuboid3DInfo GetSingleCuboid3DInfo(OrderLine orderLine, FrameworkElement pageElement, int row, int column, int rowsToUse, int columnsToUse)
        {
            int correction = 1;
            Rect pageRect = new Rect(correction, correction, pageElement.Width - (correction * 2), pageElement.Height - (correction * 2));
           
            
            double imageWidth = pageRect.Width / columnsToUse;
            double imageHeight = pageRect.Height / rowsToUse;

            var cuboidRect = new Rect(pageRect.X + column * imageWidth - correction, pageRect.Y + row * imageHeight - correction, imageWidth + 2 * correction, imageHeight + 2 * correction);
             
            // Offsets are relative to cuboidRect: the front starts at (1,1), top and bottom strips
            // run the cell's width, and left and right strips run its height. For example, a 202
            // by 102 page with one row and two columns gives 100 by 100 cells, and column 1 puts
            // cuboidRect at (100,0), sized 102 by 102.
            var front = GetSingle3DCuboidFace(pageElement, cuboidRect, correction, correction, imageWidth, imageHeight);
            var top = GetSingle3DCuboidFace(pageElement, cuboidRect, correction, 0, imageWidth, correction);
            var left = GetSingle3DCuboidFace(pageElement, cuboidRect, 0, correction, correction, imageHeight);
            var right = GetSingle3DCuboidFace(pageElement, cuboidRect, imageWidth + correction, correction, correction, imageHeight);
            // Only the bottom strip is turned, by -180 degrees about its centre.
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
        /// Returns a brush showing the width-by-height window of the page that starts at baseRect's
        /// corner plus the offset. It works by placing a page-sized Grid, painted with the page, at
        /// negative coordinates inside a clipped Canvas.
        /// </summary>
        private Brush GetSingle3DCuboidFace(FrameworkElement pageElement, Rect baseRect, double offsetX, double offsetY, double width, double height, int angle = 0)
        {
            VisualBrush pageVb = new VisualBrush(pageElement) { Stretch = Stretch.Fill };

            var gridWrapper = new Grid { Width = pageElement.Width, Height = pageElement.Height, Background = pageVb, ClipToBounds = false };
            var controlElement = new Canvas { Width = width, Height = height, ClipToBounds = true };
            
            Canvas.SetTop(gridWrapper, -1 * (baseRect.Y + offsetY));
            Canvas.SetLeft(gridWrapper, -1 * (baseRect.X + offsetX));

            if(angle != 0)
            {
                controlElement.RenderTransform = new RotateTransform(angle);
                controlElement.RenderTransformOrigin = new Point(0.5, 0.5);
            }

            controlElement.Children.Add(gridWrapper);

            return new VisualBrush(controlElement) { Stretch = Stretch.Fill };
        }
    }
}
