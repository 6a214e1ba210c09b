/*
 * Defines a canvas product stored in its parent's table. It keeps the border, white border, rear
 * wrap, rows, columns, orientation and exclude-border settings as custom property values, with
 * millimetre wrappers that convert to and from px. Padding, background area, layout area and
 * default crop size are all derived from these sizes. The crop overlay and the 3D gadget preview
 * both split the page into a rows×columns grid, and swap the two counts when the page and the
 * channel differ in orientation. Saving clears the rear wrap when the border is excluded, and
 * validation checks the grid, the border and the channel.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Utils;
using ValnoRa.ZenmeNix.Flexy;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using Binding = System.Windows.Data.Binding;
using Line = System.Windows.Shapes.Line;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    [CreableType("S_Config_Products_Canvas_SingularName")]
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class CanvasProduct : CompositionProduct
    {
        public CanvasProduct(Session session) : base(session)
        {
        }

        /// <summary>
        /// Border thickness in px, kept in the custom property store rather than an XPO column and
        /// defaulting to 0; validation rejects values of 0 or less.
        /// </summary>
        [NonPersistent, Exportable]
        public double BorderSize
        {
            get { return GetCustomPropertyValue("BorderSize", 0d); }
            set { SetCustomPropertyValue("BorderSize", value); }
        }

        /// <summary>
        /// Millimetre view of BorderSize; setting it converts back and stores px, so both
        /// properties always describe one value.
        /// </summary>
        [NonPersistent, DomainField("S_Config_Products_Canvas_BorderSizeInMm", DomainFieldType.Double)]
        public double BorderSizeInMm
        {
            get { return MeasureUtils.ConvertPxToMm(BorderSize); }
            set { BorderSize = MeasureUtils.ConvertMmToPx(value); }
        }

        /// <summary>
        /// Number of grid columns; reads 0 until AfterConstruction sets it to 1.
        /// </summary>
        [NonPersistent, Exportable, DomainField("S_Config_Products_Canvas_Columns", DomainFieldType.Integer)]
        public int Columns
        {
            get { return GetCustomPropertyValue("Columns", 0); }
            set { SetCustomPropertyValue("Columns", value); }
        }

        public override bool DefaultCreativeLayoutForOnePhotoIsBorderless
        {
            get { return true; }
        }

        /// <summary>
        /// When true, the border and white border become page padding and a background inset, the
        /// crop overlay and help text for the border are suppressed, and OnSaving zeroes
        /// RearWrapSize.
        /// </summary>
        [NonPersistent, DomainField("S_Config_Products_Canvas_ExcludeTheBorderFromTheLayout", DomainFieldType.Boolean), Exportable]
        public bool ExcludeTheBorderFromTheLayout
        {
            get { return GetCustomPropertyValue("ExcludeTheBorderFromTheLayout", false); }
            set { SetCustomPropertyValue("ExcludeTheBorderFromTheLayout", value); }
        }

        /// <summary>
        /// Orientation defaults to Horizontally; it is only offered as a custom field in Creative
        /// mode and picks the 3:2 or 2:3 proportion in GetDalvoVikPageSize.
        /// </summary>
        [NonPersistent, Exportable, DomainField("S_Config_Products_Orientation", DomainFieldType.ProductOrientation)]
        public ProductOrientation Orientation
        {
            get { return GetCustomPropertyValue("Orientation", ProductOrientation.Horizontally); }
            set { SetCustomPropertyValue("Orientation", value); }
        }

        /// <summary>
        /// Rear wrap in px; it adds to the layout inset and to the preview's inset, and is forced
        /// to 0 on save when the border is excluded.
        /// </summary>
        [NonPersistent, Exportable]
        public double RearWrapSize
        {
            get { return GetCustomPropertyValue("RearWrapSize", 0d); }
            set { SetCustomPropertyValue("RearWrapSize", value); }
        }

        [NonPersistent, DomainField("S_Config_Products_Canvas_RearWrapSizeInMm", DomainFieldType.Double)]
        public double RearWrapSizeInMm
        {
            get { return MeasureUtils.ConvertPxToMm(RearWrapSize); }
            set { RearWrapSize = MeasureUtils.ConvertMmToPx(value); }
        }

        [NonPersistent, Exportable, DomainField("S_Config_Products_Canvas_Rows", DomainFieldType.Integer)]
        public int Rows
        {
            get { return GetCustomPropertyValue("Rows", 0); }
            set { SetCustomPropertyValue("Rows", value); }
        }

        public override bool SupportsFrames
        {
            get { return true; }
        }

        public override bool SupportsGraphics
        {
            get { return false; }
        }

        public override bool SupportsMargins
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

        /// <summary>
        /// White border in px; it feeds page padding, the background area, the layout inset and the
        /// default crop size.
        /// </summary>
        [NonPersistent, Exportable]
        public double WhiteBorderSize
        {
            get { return GetCustomPropertyValue("WhiteBorderSize", 0d); }
            set { SetCustomPropertyValue("WhiteBorderSize", value); }
        }

        [NonPersistent, DomainField("S_Config_Products_Canvas_WhiteBorderSizeInMm", DomainFieldType.Double)]
        public double WhiteBorderSizeInMm
        {
            get { return MeasureUtils.ConvertPxToMm(WhiteBorderSize); }
            set { WhiteBorderSize = MeasureUtils.ConvertMmToPx(value); }
        }

        /// <summary>
        /// Starts new canvases as a 1×1 grid so the rows/columns validation passes without user
        /// input.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();

            Rows = 1;
            Columns = 1;
        }

        public override bool CanChangeCropOrientation()
        {
            return true;
        }

        public override bool CanChangeFitOrFill()
        {
            return true;
        }

        /// <summary>
        /// Returns null in Creative mode or when no hint applies; otherwise joins the border hint
        /// and the grid hint with a single space.
        /// </summary>
        public override string GetCropHelpMessage()
        {
            if (DesignMode == ProductDesignMode.Creative)
            {
                return null;
            }

            var messages = new List<string>();

            // The border hint applies only when the border is printed inside the layout and
            // therefore eats into the photo.
            if (BorderSize > 0 && ExcludeTheBorderFromTheLayout == false)
            {
                messages.Add(LocManager.GetString("S_Config_Products_Canvas_CropHelpMessage_BorderSize"));
            }

            if (Rows > 1 || Columns > 1)
            {
                messages.Add(LocManager.GetString("S_Config_Products_Canvas_CropHelpMessage_RowsAndColumns"));
            }

            if (messages.Count > 0)
            {
                return string.Join(" ", messages.ToArray());
            }

            return null;
        }

        /// <summary>
        /// Orientation is appended to the field list only for Creative design mode; the other
        /// fields are always listed.
        /// </summary>
        public override string GetCustomFields()
        {
            var customOrientation = string.Empty;
            if (DesignMode == ProductDesignMode.Creative)
                customOrientation = ",Orientation";
            return "Rows+Columns+BorderSizeInMm,WhiteBorderSizeInMm,RearWrapSizeInMm,ExcludeTheBorderFromTheLayout+DesignMode" + customOrientation;
        }

        /// <summary>
        /// Creative mode keeps the original size. Otherwise the crop is the channel's minimum size
        /// minus the borders, chosen by three cases checked in order.
        /// </summary>
        public override Size GetDefaultCropSize(Size originalSize)
        {
            if (DesignMode == ProductDesignMode.Creative)
            {
                return originalSize;
            }
            // Example: BorderSize 10 and WhiteBorderSize 5 give 30, which is subtracted from both
            // the minimum width and the minimum height.
            if (ExcludeTheBorderFromTheLayout)
            {
                var totalBorderSize = (BorderSize + WhiteBorderSize) * 2;
                var actualWidth = totalBorderSize;
                var actualHeight = totalBorderSize;
                return new Size(DefaultOutputProfileChannel.MinWidth - actualWidth, DefaultOutputProfileChannel.MinHeight - actualHeight);
            }

            // Fixed-size channel: subtract the margins plus twice the white border from each
            // dimension.
            if (!DefaultOutputProfileChannel.IsVariable)
            {
                var actualWidth = MarginLeft + MarginRight + WhiteBorderSize * 2;
                var actualHeight = MarginTop + MarginBottom + WhiteBorderSize * 2;
                return new Size(DefaultOutputProfileChannel.MinWidth - actualWidth, DefaultOutputProfileChannel.MinHeight - actualHeight);
            }

            // Variable channel: the image pixel size is converted to px at the channel's DPI, then
            // fitted between the channel's min and max sizes, passing 0.05 and true as they stand.
            var originalWidth = MeasureUtils.ConvertPixelToPx(originalSize.Width, DefaultOutputProfileChannel.GetDpiX());
            var originalHeight = MeasureUtils.ConvertPixelToPx(originalSize.Height, DefaultOutputProfileChannel.GetDpiY());
            return SizeUtils.GetVariableSize(new Size(originalWidth, originalHeight), DefaultOutputProfileChannel.MinHeight, DefaultOutputProfileChannel.MaxHeight, DefaultOutputProfileChannel.MinWidth, DefaultOutputProfileChannel.MaxWidth, 0.05, true);
        }

        /// <summary>
        /// Builds one cuboid per grid cell in row-major order and hands them to the 3D preview
        /// control, with extra space equal to the larger page side divided by 50 (for example,
        /// 1000×600 gives 20).
        /// </summary>
        public override FrameworkElement GetGadgetPreviewElement(OrderLine orderLine, FrameworkElement pageElement, double width, double height)
        {
            // If the page element is rotated relative to the channel, Rows and Columns are swapped
            // so the grid follows the displayed page.
            var keepSameOrientation = SizeUtils.HaveSameOrientations(new Size(pageElement.Width, pageElement.Height), new Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight));
            var rowsToUse = keepSameOrientation ? Rows : Columns;
            var columnsToUse = keepSameOrientation ? Columns : Rows;
            var cuboidsInfo = new List<Cuboid3DInfo>();
            for (var row = 0; row < rowsToUse; row++)
            {
                for (var column = 0; column < columnsToUse; column++)
                {
                    cuboidsInfo.Add(GetSingleCuboid3DInfo(orderLine, pageElement, row, column, rowsToUse, columnsToUse));
                }
            }

            var canvasExtraSpace = Math.Max(pageElement.Width, pageElement.Height) / 50d;
            var previewElement = new Canvas3DPreviewControl(cuboidsInfo, rowsToUse, columnsToUse, canvasExtraSpace);
            return previewElement;
        }

        /// <summary>
        /// Returns no overlay in Creative mode or when the border is excluded. Otherwise it returns
        /// a grid the size of the visible front face: a crimson outline plus dashed lines at the
        /// row and column splits.
        /// </summary>
        public override FrameworkElement GetInsideCropElement(Size parentElementSize, OutputProfileChannel channel)
        {
            if (DesignMode == ProductDesignMode.Creative)
            {
                return null;
            }
            if (ExcludeTheBorderFromTheLayout)
            {
                return null;
            }

            var sameOrientation = SizeUtils.HaveSameOrientations(parentElementSize, new Size(channel.MaxWidth, channel.MaxHeight));
            var channelHeight = sameOrientation ? channel.MaxHeightInMm : channel.MaxWidthInMm;
            var channelWidth = sameOrientation ? channel.MaxWidthInMm : channel.MaxHeightInMm;
            // Scales the parent size by the share of the channel left after the border and rear
            // wrap on both sides. Example: height 300 mm, border 20 mm and wrap 5 mm give 250/300
            // of the parent height.
            var targetHeight = parentElementSize.Height * (channelHeight - (BorderSizeInMm * 2) - (RearWrapSizeInMm * 2)) / channelHeight;
            var targetWidth = parentElementSize.Width * (channelWidth - (BorderSizeInMm * 2) - (RearWrapSizeInMm * 2)) / channelWidth;
            var rowCount = sameOrientation ? Rows : Columns;
            var columnCount = sameOrientation ? Columns : Rows;
            var grid = new Grid {Width = targetWidth, Height = targetHeight};

            // The brush and the dash pattern are shared by the row lines and the column lines.
            var lineColor = Brushes.SteelBlue;
            var dashArray = new DoubleCollection(new[] {5d, 5d});
            var rows = new UniformGrid {Rows = rowCount};
            // A UniformGrid with rowCount cells gets rowCount-1 lines, each bottom-aligned in its
            // cell, so the lines fall on the inner boundaries and the last cell stays empty; a
            // single row draws none.
            for (var i = 0; i < rowCount - 1; i++)
            {
                var line = new Line
                {
                    Stretch = Stretch.Fill,
                    StrokeThickness = 2,
                    Stroke = lineColor,
                    X2 = 1,
                    StrokeDashArray = dashArray,
                    VerticalAlignment = VerticalAlignment.Bottom
                };
                rows.Children.Add(line);
            }

            var columns = new UniformGrid {Columns = columnCount};
            // Same scheme for columns, with right-aligned vertical lines.
            for (var i = 0; i < columnCount - 1; i++)
            {
                var line = new Line
                {
                    Stretch = Stretch.Fill,
                    StrokeThickness = 2,
                    Stroke = lineColor,
                    Y2 = 1,
                    StrokeDashArray = dashArray,
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                columns.Children.Add(line);
            }

            var outsideBorder = new Rectangle {Stroke = Brushes.Crimson, StrokeThickness = 2};
            grid.Children.Add(outsideBorder);
            grid.Children.Add(rows);
            grid.Children.Add(columns);

            return grid;
        }

        /// <summary>
        /// An excluded border pads by border plus white border, otherwise any positive white border
        /// pads alone; with neither, the base padding is used.
        /// </summary>
        public override Thickness GetPagePadding(int pagePosition)
        {
            if (ExcludeTheBorderFromTheLayout)
            {
                return new Thickness(BorderSize + WhiteBorderSize);
            }

            if (WhiteBorderSize > 0)
            {
                return new Thickness(WhiteBorderSize);
            }

            return base.GetPagePadding(pagePosition);
        }

        /// <summary>
        /// Edit and change photo are always offered; the frame action is offered only when the
        /// product has frames.
        /// </summary>
        public override IEnumerable<ProductCompositionAction> GetProductCompositionActions()
        {
            yield return new ProductCompositionAction("S_Views_EditViewPages_EditPhoto", "EditPhoto", "ModifyPage");
            yield return new ProductCompositionAction("S_Views_EditViewPages_ChangePhoto", "ChangePhoto", "ChangeVis");
            if (HasFrames)
                yield return new ProductCompositionAction("S_Views_EditViewPages_ChangeProductFrame", "ChangeProductFrame", "Edge");
        }

        /// <summary>
        /// A canvas order line always holds exactly one page.
        /// </summary>
        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            return new Range<int>(1, 1);
        }

        public override bool ShowGadgetPreviewBackground(OrderLine orderLine)
        {
            return false;
        }

        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);

            // Collects every error that applies rather than stopping at the first; the channel
            // check is skipped when there is no default channel.
            if ((Rows < 1) || (Columns < 1))
            {
                add("S_Config_Products_Canvas_Errors_RowsAndColumns");
            }

            if (BorderSize <= 0)
            {
                add("S_Config_Products_Canvas_Errors_BorderSize");
            }

            if ((DefaultOutputProfileChannel != null) && DefaultOutputProfileChannel.IsVariable)
            {
                add("S_Config_Products_Errors_ChannelMustBeNotVariable");
            }
        }

        /// <summary>
        /// Each size is truncated to int on its own before adding. Example: white border 5.7 and an
        /// excluded border of 10.9 give 5 + 10 = 15, inset on all four sides.
        /// </summary>
        protected override FlexyRect GetBackgroundArea(int page, double width, double height)
        {
            var background = (int)WhiteBorderSize;
            if (ExcludeTheBorderFromTheLayout)
            {
                background += (int)BorderSize;
            }

            return new FlexyRect(background, background, width - (background * 2), height - (background * 2));
        }

        protected override PresentationCategory GetDefaultAutoCategory(PresentationCategory root)
        {
            return root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.Canvases);
        }

        protected override string GetDefaultIconName()
        {
            return "Canvas.png";
        }

        protected override FlexyRect GetLayoutArea(int page, double width, double height)
        {
            // The sum is rounded once with Convert.ToInt32, which rounds half to even, so 17.5
            // becomes 18 and 16.5 becomes 16; the layout is inset by that amount on every side.
            var layoutArea = System.Convert.ToInt32(BorderSize + WhiteBorderSize + RearWrapSize);
            return new FlexyRect(layoutArea, layoutArea, width - (layoutArea * 2), height - (layoutArea * 2));
        }

        /// <summary>
        /// Fits a 3:2 proportion (2:3 when vertical) to the default channel's maximum size.
        /// </summary>
        protected override Size GetDalvoVikPageSize(int pagePosition, OrderLine orderLine = null)
        {
            var proportion = new Size(3, 2);
            if (Orientation == ProductOrientation.Vertically)
                proportion = new Size(2, 3);

            var channelSize = new Size(DefaultOutputProfileChannel.MaxWidth, DefaultOutputProfileChannel.MaxHeight);
            return SizeUtils.GetAdjustedSize(channelSize, proportion);
        }

        protected override string GetDalvoVikWizardName()
        {
            // Only Creative mode has a wizard; every other mode returns null.
            switch (DesignMode)
            {
                case ProductDesignMode.Creative:
                    return "PhotoCreativeCanvasWizard";
            }

            return null;
        }

        protected override object GetTemplateCompositionModeInternal(TemplateCompositionModeStep step)
        {
            return new GadgetPagesView();
        }

        /// <summary>
        /// The rear wrap is cleared before the base save runs, so the stored value is already zero
        /// when base.OnSaving executes.
        /// </summary>
        protected override void OnSaving()
        {
            if (ExcludeTheBorderFromTheLayout)
            {
                RearWrapSize = 0;
            }

            base.OnSaving();
        }

        /// <summary>
        /// Produces a brush showing a width×height window of the page. A page-sized grid painted
        /// with the page is shifted by minus (baseRect origin + offset), so that point lands at the
        /// clipping canvas origin. A non-zero angle rotates the window around its centre.
        /// </summary>
        private Brush GetSingle3DCuboidFace(FrameworkElement pageElement, Rect baseRect, double offsetX, double offsetY, double width, double height, int angle = 0)
        {
            var background = new VisualBrush(pageElement) {Stretch = Stretch.Fill};
            var grid = new Grid {Width = pageElement.Width, Height = pageElement.Height, Background = background, ClipToBounds = false};
            var cropCanvas = new Canvas {Width = width, Height = height, ClipToBounds = true};
            Canvas.SetTop(grid, -1 * (baseRect.Y + offsetY));
            Canvas.SetLeft(grid, -1 * (baseRect.X + offsetX));
            if (angle != 0)
            {
                cropCanvas.RenderTransform = new RotateTransform(angle);
                cropCanvas.RenderTransformOrigin = new Point(0.5, 0.5);
            }
            cropCanvas.Children.Add(grid);
            return new VisualBrush(cropCanvas) { Stretch = Stretch.Fill };
        }

        /// <summary>
        /// Cuts one cell from the page after insetting it by BorderSize on each side, using the
        /// same shift-and-clip approach as GetSingle3DCuboidFace but returning the clipped canvas
        /// itself.
        /// </summary>
        private FrameworkElement GetSingleCanvasElementByRowAndColumn(FrameworkElement pageElement, int row, int column, int rowsToUse, int columnsToUse)
        {
            var background = new VisualBrush(pageElement) {Stretch = Stretch.UniformToFill};
            var area = new Rect(BorderSize, BorderSize, pageElement.Width - (BorderSize * 2), pageElement.Height - (BorderSize * 2));
            var width = area.Width / columnsToUse;
            var height = area.Height / rowsToUse;
            var grid = new Grid {Width = pageElement.Width, Height = pageElement.Height, Background = background, ClipToBounds = false};
            var cropCanvas = new Canvas {Width = width, Height = height, ClipToBounds = true};
            Canvas.SetTop(grid, -1 * ((height * row) + area.Top));
            Canvas.SetLeft(grid, -1 * ((width * column) + area.Left));
            cropCanvas.Children.Add(grid);
            return cropCanvas;
        }

        /// <summary>
        /// Sizes are scaled from page px to the element's pixels by the ratio of element width to
        /// page width. Example: element 600, page 1200 and BorderSize 40 give borderSize 20. The
        /// inset area excludes the border, white border and rear wrap on each side.
        /// </summary>
        private Cuboid3DInfo GetSingleCuboid3DInfo(OrderLine orderLine, FrameworkElement pageElement, int row, int column, int rowsToUse, int columnsToUse)
        {
            var borderSize = pageElement.Width * BorderSize / GetPageSize(orderLine, 0).Width;
            var whiteBorderSize = pageElement.Width * (WhiteBorderSize + RearWrapSize) / GetPageSize(orderLine, 0).Width;
            var area = new Rect(borderSize + whiteBorderSize, borderSize + whiteBorderSize, pageElement.Width - (borderSize * 2) - (whiteBorderSize * 2), pageElement.Height - (borderSize * 2) - (whiteBorderSize * 2));
            var width = area.Width / columnsToUse;
            var height = area.Height / rowsToUse;
            // The cuboid rectangle is the cell grown by borderSize on every side, so the side
            // faces are taken from the strips around the cell.
            var cuboidRect = new Rect(area.X + (column * width) - borderSize, area.Y + (row * height) - borderSize, width + (borderSize * 2), height + (borderSize * 2));
            var cuboid = new Cuboid3DInfo();
            // The front offset (borderSize, borderSize) maps back to the cell itself; the top,
            // left, right and bottom faces take the borderSize-thick strips around it.
            cuboid.Front = GetSingle3DCuboidFace(pageElement, cuboidRect, borderSize, borderSize, width, height);
            cuboid.Top = GetSingle3DCuboidFace(pageElement, cuboidRect, borderSize, 0, width, borderSize);
            cuboid.Left = GetSingle3DCuboidFace(pageElement, cuboidRect, 0, borderSize, borderSize, height);
            cuboid.Right = GetSingle3DCuboidFace(pageElement, cuboidRect, width + borderSize, borderSize, borderSize, height);
            // The bottom strip is rotated 180 degrees, which turns it around its centre before it
            // is applied as a face.
            cuboid.Bottom = GetSingle3DCuboidFace(pageElement, cuboidRect, borderSize, height + borderSize, width, borderSize, -180);
            cuboid.Back = Brushes.White;
            cuboid.Width = width;
            cuboid.Height = height;
            // The cuboid depth equals the scaled border, so the wrapped edge appears as thick as
            // it is printed.
            cuboid.Depth = borderSize;
            return cuboid;
        }
    }
}
