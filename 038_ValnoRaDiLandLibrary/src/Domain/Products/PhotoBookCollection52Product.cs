/*
 * Defines a fixed-size photo book product that takes exactly 52 photos and lays out its cover from
 * two hard-coded position tables, one for each half of the cover. GetCoverPageElement builds one
 * image queue and passes it first through the front table on the right half, then through the back
 * table on the left half. This fills the front slots before the back slots. AddCoverImages parses
 * each table entry and converts it with LanrenexFlexiBookUtils.ConvertFlexiToPageRect against that
 * half's rectangle. The title is placed on the right half the same way, and the logo box is sized
 * as fractions of the whole canvas.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Utils;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    [DevExpress.Xpo.MapInheritanceAttribute(MapInheritanceType.ParentTable)]
    [CreableType("The Collection 52")]
    public class PhotoBookCollection52Product : PhotoBookCollectionProductBase
    {
        /// <summary>
        /// Each table is a '|'-separated list of 26 entries. Each entry holds four comma-separated
        /// integers that AddCoverImages reads as x, y, w, h. The two tables together give 52 slots,
        /// one for each accepted photo.
        /// </summary>
        private const string backPageImages = "0,147,209,221|" +
                                              "0,146,209,378|" +
                                              "0,147,209,534|" +
                                              "0,147,209,691|" +
                                              "0,147,209,848|" +
                                              "223,196,176,15|" +
                                              "223,147,176,221|" +
                                              "223,146,176,378|" +
                                              "223,147,176,534|" +
                                              "223,147,176,691|" +
                                              "223,147,176,848|" +
                                              "412,147,176,221|" +
                                              "412,146,176,378|" +
                                              "412,147,176,534|" +
                                              "412,147,176,691|" +
                                              "412,147,176,848|" +
                                              "601,196,176,15|" +
                                              "601,147,176,221|" +
                                              "601,146,176,378|" +
                                              "601,147,176,534|" +
                                              "601,147,176,691|" +
                                              "601,147,176,848|" +
                                              "790,146,210,378|" +
                                              "790,147,210,534|" +
                                              "790,147,210,691|" +
                                              "790,147,210,848";

        /// <summary>
        /// Slots for the right half. They are consumed first, so with 26 or fewer images the back
        /// half gets none.
        /// </summary>
        private const string frontPageImages = "0,147,209,5|" +
                                               "0,147,209,162|" +
                                               "0,147,209,319|" +
                                               "0,148,209,475|" +
                                               "0,148,209,632|" +
                                               "0,197,209,789|" +
                                               "223,147,176,5|" +
                                               "223,147,176,162|" +
                                               "223,147,176,319|" +
                                               "223,148,176,475|" +
                                               "223,148,176,632|" +
                                               "223,197,176,789|" +
                                               "412,147,176,5|" +
                                               "412,147,176,162|" +
                                               "412,147,176,319|" +
                                               "412,148,176,475|" +
                                               "412,148,176,632|" +
                                               "412,197,176,789|" +
                                               "601,147,176,5|" +
                                               "601,197,176,789|" +
                                               "790,147,210,5|" +
                                               "790,147,210,162|" +
                                               "790,147,210,319|" +
                                               "790,148,210,475|" +
                                               "790,148,210,632|" +
                                               "790,197,210,789";

        public PhotoBookCollection52Product(Session session) : base(session) { }

        public override bool CopyAllFilesBeforePreview
        {
            get { return true; }
        }

        private Brush BorderBrush => new SolidColorBrush(Color.FromRgb(231, 231, 231));

        /// <summary>
        /// Minimum and maximum are both 52, the total number of slots in the two position tables.
        /// </summary>
        public override Range<int> GetRangeOfAcceptedPhotos(OrderLineContext context)
        {
            return new Range<int>(52, 52);
        }

        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            return new Range<int>(52, 52);
        }

        public override int GetLannelixVariableAmountValue()
        {
            return 52;
        }

        protected override FrameworkElement GetCoverPageElement(OrderLine orderLine, IEnumerable<OrderLineImage> images)
        {
            // Cover images get a transparent border of CoverImagesBorderSize rather than a brush
            // taken from the cover background.
            SolidColorBrush borderBrush = Brushes.Transparent;
            Brush textBrush = orderLine.DefaultCoverBackground.GetTextBrush(Brushes.White);

            var canvas = new Canvas {
                Width = CoverPageWidth,
                Height = CoverPageHeight
            };

            // The two halves are each 2102 wide and 1570 high and meet at x = 2102. They are
            // passed on as given, without a Dpi conversion here.
            var rightSide = new Rect(2102, 0, 2102, 1570);
            var leftSide = new Rect(0, 0, 2102, 1570);

            // One shared queue carries over between the two AddCoverImages calls, so the call
            // order decides where each image lands. Images 1–26 go to the front table and images
            // 27–52 go to the back table.
            Queue<OrderLineImage> queue = new Queue<OrderLineImage>(images);
            AddCoverImages(borderBrush, queue, rightSide, canvas, frontPageImages);
            AddCoverImages(borderBrush, queue, leftSide, canvas, backPageImages);

            // The title box uses the same argument order and convention as the table entries and
            // is placed relative to the right half.
            Rect textRect = LanrenexFlexiBookUtils.ConvertFlexiToPageRect(160, 600, 619, 178, rightSide, Dpi);
            canvas.Children.Add(CreatePagesUtils.GetTextElement(orderLine.PhotoBookTitle, textRect, FontFamily, FontSize, textBrush));

            // The logo box starts 6% in from the left and 80% down, and is 12.5% of the canvas
            // wide and 20% high, so it reaches the bottom edge. Inflate by −10% of each dimension
            // then shrinks every side by that amount. For a 4000 by 1600 canvas the box goes from
            // 500 by 320 to 400 by 256.
            Rect logoWhiteBox = new Rect(canvas.Width * 0.06, canvas.Height * 0.8,
                                  canvas.Width * 0.125, canvas.Height * 0.2);
            logoWhiteBox.Inflate(logoWhiteBox.Width * -0.1, logoWhiteBox.Height * -0.1);
            AddLannelixLogo(orderLine, canvas, logoWhiteBox);

            return canvas;
        }

        private void AddCoverImages(Brush borderBrush, Queue<OrderLineImage> queue, Rect area, Canvas canvas, string imagePositions)
        {
            foreach (var imagePosition in imagePositions.Split('|'))
            {
                // Every entry is parsed, even after the queue is empty, so a malformed entry makes
                // int.Parse throw.
                string[] splitted = imagePosition.Split(',');
                int x = int.Parse(splitted[0]);
                int y = int.Parse(splitted[1]);
                int w = int.Parse(splitted[2]);
                int h = int.Parse(splitted[3]);
                // Slots beyond the number of queued images stay empty, and leftover images remain
                // in the queue for the next call.
                if (queue.Count > 0)
                {
                    OrderLineImage image = queue.Dequeue();
                    // The parsed values are passed in the order h, x, y, w, together with the
                    // half's rectangle and Dpi.
                    Rect destinationRect = LanrenexFlexiBookUtils.ConvertFlexiToPageRect(h, x, y, w, area, Dpi);
                    canvas.Children.Add(CreatePagesUtils.GetImageElement(borderBrush, CoverImagesBorderSize, image, destinationRect));
                }
            }
        }
    }
}
