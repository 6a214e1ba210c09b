/*
 * Defines a fixed-size photo book product that takes exactly 100 photos and renders its cover as a
 * grid of equal cells, 16 columns by 7 rows. GetCoverPageElement walks the grid row by row and
 * skips a fixed set of reserved cells. It places the next queued image in each free cell. The
 * title and the logo box then go into the reserved cells. GetBoxRect is the one place that turns
 * grid coordinates and spans into canvas rectangles, so every element on the cover shares the same
 * cell size and the same 25-pixel gutters.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.DigitalSignage;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Utils;
using System.Windows.Media;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    [DevExpress.Xpo.MapInheritanceAttribute(MapInheritanceType.ParentTable)]
    [CreableType("The Collection 100")]
    public class PhotoBookCollection100Product : PhotoBookCollectionProductBase
    {
        public PhotoBookCollection100Product(Session session) : base(session) { }

        public override bool CopyAllFilesBeforePreview
        {
            get { return true; }
        }

        public override double CoverPageHeight
        {
            // Cover size is given in pixels (4256 by 1572) and converted with the product's Dpi on
            // each read.
            get { return MeasureUtils.ConvertPixelToPx(1572, Dpi); }
        }

        public override double CoverPageWidth
        {
            get { return MeasureUtils.ConvertPixelToPx(4256, Dpi); }
        }

        /// <summary>
        /// Minimum and maximum are both 100, matching the 100 free grid cells on the cover.
        /// </summary>
        public override Range<int> GetRangeOfAcceptedPhotos(OrderLineContext context)
        {
            return new Range<int>(100, 100);
        }

        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            return new Range<int>(100, 100);
        }

        public override int GetLannelixVariableAmountValue()
        {
            return 100;
        }

        protected override FrameworkElement GetCoverPageElement(OrderLine orderLine, IEnumerable<OrderLineImage> images)
        {
            Brush borderBrush = orderLine.DefaultCoverBackground.GetBorderBrush(Brushes.White);
            Brush textBrush = orderLine.DefaultCoverBackground.GetTextBrush(Brushes.White);

            var canvas = new Canvas {
                Width = CoverPageWidth,
                Height = CoverPageHeight
            };

            var imageQueue = new Queue<OrderLineImage>(images);

            // Reserved cells are stored as (column, row). The grid has 16 × 7 = 112 cells, and
            // removing these 12 leaves exactly 100 image slots. Row 5, columns 9–14 is the title
            // strip, row 6, columns 0–2 is the logo box, and the three single cells in column 0
            // stay empty.
            var usedPointList = new List<Point> {
                                                    new Point(0, 0),
                                                    new Point(0, 2),
                                                    new Point(0, 4),
                                                    new Point(9, 5), new Point(10, 5), new Point(11, 5), new Point(12, 5), new Point(13, 5), new Point(14, 5),
                                                    new Point(0, 6), new Point(1, 6), new Point(2, 6)
                                                };

            for (int row = 0; row < 7; row++)
            {
                for (int column = 0; column < 16; column++)
                {
                    // Cells are filled left to right, top to bottom. With fewer images the later
                    // free cells stay empty, and images beyond the 100th are never placed.
                    if (usedPointList.FindIndex(x => (int)x.X == column && (int)x.Y == row) < 0 && imageQueue.Count > 0)
                    {
                        OrderLineImage image = imageQueue.Dequeue();
                        Rect rect = GetBoxRect(canvas, row, column, 1, 1);
                        canvas.Children.Add(CreatePagesUtils.GetImageElement(Brushes.Transparent, new Thickness(0), image, rect));
                    }
                }
            }

            Rect textRect = GetBoxRect(canvas, 5, 9, 1, 6);
            canvas.Children.Add(CreatePagesUtils.GetTextElement(orderLine.PhotoBookTitle, textRect, FontFamily, FontSize, textBrush));

            //Create white box for logo
            Rect logoRect = GetBoxRect(canvas, 6, 0, 1, 3);
            // The logo box is narrowed by one gutter on each side here, then Inflate insets every
            // side by one more gutter. It ends up two gutters in from its cells horizontally and
            // one gutter in vertically.
            double spacing = MeasureUtils.ConvertPixelToPx(25, Dpi);
            logoRect.X += spacing;
            logoRect.Width -= spacing * 2;
            logoRect.Inflate(-1 * spacing, -1 * spacing);
            AddLannelixLogo(orderLine, canvas, logoRect);

            return canvas;
        }

        private Rect GetBoxRect(Canvas canvas, int row, int column, int noOfRows, int noOfColumns)
        {
            // Worked example with a spacing of 25 and a 2025 by 850 canvas: content is 1975 wide,
            // so a cell is (1975 − 375) / 16 = 100 wide and (850 − 150) / 7 = 100 high. Row 5,
            // column 9 spanning 6 columns then gives left 25 + 900 + 225 = 1150, top 625 and width
            // 600 + 125 = 725.
            double spacing = MeasureUtils.ConvertPixelToPx(25, Dpi);
            var contentRect = new Rect(spacing, 0, canvas.Width - spacing * 2, canvas.Height);

            double width = (contentRect.Width - spacing * 15) / 16;
            double height = (contentRect.Height - spacing * 6) / 7;

            double left = contentRect.X + column * width + column * spacing;
            double top = contentRect.Y + row * height + row * spacing;

            // A span includes the gutters between the cells it covers but not the outer ones.
            return new Rect(left, top, noOfColumns * width + (noOfColumns - 1) * spacing, noOfRows * height + (noOfRows - 1) * spacing);
        }
    }
}
