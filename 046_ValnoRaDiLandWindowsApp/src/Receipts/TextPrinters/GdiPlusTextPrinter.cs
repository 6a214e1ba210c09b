/*
 * Prints receipt layout XML directly on a Windows printer through GDI+. PrintText starts a
 * single-page print job; its page handler parses the XML, converts the page bounds from hundredths
 * of an inch to device pixels, shrinks them by the margin, caps the width and calls Render. Render
 * draws child elements top to bottom and keeps the vertical position in a ref float shared with
 * its recursive calls. It handles Separator, If, Text and Image elements and skips any other
 * element.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Collections;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.WindowsApp.Receipts.TextPrinters
{
    internal class GdiPlusTextPrinter : TextPrinter
    {
        private readonly int marginInMm;
        private readonly int maxWidthInMm;
        private readonly int additionalBottomInMm;
        private readonly string printerName;
        /// <summary>
        /// Sizes are in millimetres and are converted to pixels at each page's printer resolution.
        /// The defaults give a 5 mm margin, an 80 mm width cap and 20 mm of extra space below the
        /// content.
        /// </summary>
        public GdiPlusTextPrinter(string printerName, int marginInMm = 5, int maxWidthInMm = 80, int additionalBottomInMm = 20)
        {
            this.printerName = printerName;
            this.marginInMm = marginInMm;
            this.maxWidthInMm = maxWidthInMm;
            this.additionalBottomInMm = additionalBottomInMm;
        }

        public override void PrintText(string text)
        {
            using (PrintDocument document = new PrintDocument())
            {
                // StandardPrintController prints without showing a progress dialog.
                document.PrintController = new StandardPrintController();
                document.PrinterSettings.PrinterName = printerName;
                document.PrintPage += (sender, e) =>
                {
                    int dpiX = e.PageSettings.PrinterResolution.X;
                    int dpiY = e.PageSettings.PrinterResolution.Y;
                    int margin = (int)MeasureUtils.ConvertCmToPixel(marginInMm / 10.0, dpiX);
                    int additionalBottom = (int)MeasureUtils.ConvertCmToPixel(additionalBottomInMm / 10.0, dpiX);
                    int maxWidth = (int)MeasureUtils.ConvertCmToPixel(maxWidthInMm / 10.0, dpiX);
                    // The XML is parsed inside the handler, so malformed text throws from
                    // document.Print.
                    var xml = XElement.Parse(text);

                    var bounds = e.PageBounds;
                    e.Graphics.PageUnit = GraphicsUnit.Pixel;
                    // PageBounds are in hundredths of an inch: at 300 dpi, a width of 315 becomes
                    // 945 pixels.
                    bounds.X = Convert.ToInt32(dpiX * bounds.X / 100.0);
                    bounds.Y = Convert.ToInt32(dpiY * bounds.Y / 100.0);
                    bounds.Width = Convert.ToInt32(dpiX * bounds.Width / 100.0);
                    bounds.Height = Convert.ToInt32(dpiY * bounds.Height / 100.0);
                    // Negative inflation moves each edge inward by the margin, so width and height
                    // each lose twice the margin before the width is capped.
                    bounds.Inflate(-1 * margin, -1 * margin);
                    bounds.Width = Math.Min(maxWidth, bounds.Width);

                    Rectangle rect = new System.Drawing.Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
                    float y = rect.Y;
                    Render(e.Graphics, xml, rect, ref y);
                    e.Graphics.DrawRectangle(System.Drawing.Pens.Transparent, new System.Drawing.Rectangle(0, (int)y, 1, additionalBottom));  // Hack to cut the receipt
                    // Exactly one page is printed, and content below the page bounds does not
                    // continue on another page.
                    e.HasMorePages = false;
                };
                document.Print();
            }
        }

        private void Render(Graphics g, XElement element, Rectangle bounds, ref float y)
        {
            // x restarts at the left edge on every Render call, so content inside an If does not
            // continue the parent's horizontal position.
            float x = bounds.X;
            foreach (var innerElement in element.Elements())
            {
                Logger.Info(innerElement.Name.ToString());
                switch (innerElement.Name.ToString())
                {
                    case "Separator":
                        string type = XLinqUtils.GetAttributeValueOrDefault(innerElement, "Type", "Space");
                        // A missing Height is 0, so a Separator without one advances nothing; a
                        // Double separator then draws both lines at the same y.
                        int height = XLinqUtils.GetAttributeValueOrDefault<int>(innerElement, "Height", 0);
                        if (type.Equals("Double"))
                        {
                            g.DrawLine(Pens.Black, (float)bounds.X, y, (float)bounds.Right, y);
                            y += height;
                            g.DrawLine(Pens.Black, (float)bounds.X, y, (float)bounds.Right, y);
                        }
                        else if (type.Equals("Line"))
                        {
                            // Integer halves centre the line in the space: Height 5 advances 2,
                            // draws, then advances 2 more, so an odd height loses one pixel.
                            y += height / 2;
                            g.DrawLine(Pens.Black, (float)bounds.X, y, (float)bounds.Right, y);
                            y += height / 2;
                        }
                        else if (type.Equals("Space"))
                        {
                            y += height;
                        }
                        break;
                    case "If":
                        // A missing HasContent attribute makes .Value throw. An empty value skips
                        // the whole block, and its children take no space.
                        string hasContent = innerElement.Attribute("HasContent").Value;
                        if (!hasContent.HasContent()) continue;
                        Render(g, innerElement, bounds, ref y);
                        break;
                    case "Text":
                        string text = innerElement.Attribute("Text").Value.OrDefault("%null%");
                        string fontName = XLinqUtils.GetAttributeValueOrDefault(innerElement, "Font", "Tahoma");
                        bool inline = XLinqUtils.GetAttributeValueOrDefault<bool>(innerElement, "Inline", true);
                        int size = XLinqUtils.GetAttributeValueOrDefault<int>(innerElement, "Size", 4);
                        FontStyle style = XLinqUtils.GetAttributeValueOrDefault<FontStyle>(innerElement, "Style", FontStyle.Regular);
                        // Size is in millimetres, so the default of 4 gives a 4 mm font.
                        var font = new Font(fontName, size, style, GraphicsUnit.Millimeter);
                        var format = new StringFormat();
                        format.Alignment = XLinqUtils.GetAttributeValueOrDefault<StringAlignment>(innerElement, "Alignment", StringAlignment.Near);
                        format.LineAlignment = XLinqUtils.GetAttributeValueOrDefault<StringAlignment>(innerElement, "LineAlignment", StringAlignment.Near);
                        format.Trimming = StringTrimming.Word;
                        var textSize = g.MeasureString(text, font, bounds.Width);
                        // When OrDefault yields the %null% placeholder, the text is measured and
                        // still advances the position, but it is not drawn.
                        if (!text.Equals("%null%"))
                        {
                            // The drawing box runs from x to the right edge of bounds and is as
                            // tall as the measured text.
                            g.DrawString(text, font, Brushes.Black, new RectangleF(x, y, bounds.Width - x + bounds.X, textSize.Height), format);
                        }

                        // Inline text ends its line. With Inline false, the next element starts to
                        // the right at the same y, and y does not advance.
                        if (inline)
                        {
                            x = bounds.X;
                            y += textSize.Height;
                        }
                        else
                        {
                            x += textSize.Width;
                        }
                        break;
                    case "Image":
                        try
                        {
                            string imagePath = XLinqUtils.GetAttributeValueOrDefault(innerElement, "File", null);
                            // Without a File attribute, or with a Height of 0, the image is
                            // skipped and takes no space.
                            if (imagePath == null) continue;

                            int imageHeight = XLinqUtils.GetAttributeValueOrDefault<int>(innerElement, "Height", 0);
                            if (imageHeight == 0) continue;

                            var image = Image.FromFile(imagePath);
                            // SizeUtils.GetInnerRect places the image inside a full-width box of
                            // the given Height, based on the image's pixel size.
                            var rect = SizeUtils.GetInnerRect(new System.Windows.Rect(bounds.X, y, bounds.Width, imageHeight),
                                new System.Windows.Size(image.Width, image.Height));
                            Logger.Info(rect.ToString());
                            g.DrawImage(image, new System.Drawing.Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height));
                            image.Dispose();
                            y += imageHeight;
                        }
                        catch (Exception ex)
                        {
                            // A missing or unreadable file is logged and y does not advance, so
                            // the following elements close up.
                            Logger.Error(ex);
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
