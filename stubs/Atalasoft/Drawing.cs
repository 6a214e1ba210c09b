// Stand-in for Atalasoft DotImage's drawing and printing helpers (Atalasoft.Imaging.Drawing, .WinControls):
// a canvas that draws on an AtalaImage through GDI+, and a PrintDocument that prints one image a page.
using System;
using System.Drawing;
using System.Drawing.Printing;

namespace Atalasoft.Imaging.Drawing
{
    public enum LineStyle { Solid }

    public class AtalaPen
    {
        public AtalaPen(Color color, float width, LineStyle style)
        {
            Color = color;
            Width = width;
        }

        public Color Color { get; }

        public float Width { get; }
    }

    public class Canvas
    {
        readonly AtalaImage image;

        public Canvas(AtalaImage image) { this.image = image; }

        public void DrawRectangle(Rectangle rectangle, AtalaPen pen)
        {
            using (var g = image.GetGraphics())
            using (var gdiPen = new Pen(pen.Color, pen.Width))
            {
                g.DrawRectangle(gdiPen, rectangle);
            }
        }
    }
}

namespace Atalasoft.Imaging.WinControls
{
    public enum PrintScaleMode { FitWithoutMargins }

    /// <summary>Prints Images one a page, each scaled to fit the margin bounds keeping its proportions.</summary>
    public class ImagePrintDocument : PrintDocument
    {
        int page;

        public AtalaImage[] Images { get; set; }

        public PrintScaleMode ScaleMode { get; set; }

        public bool Center { get; set; }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            page = 0;
            base.OnBeginPrint(e);
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            var image = Images[page++];
            var bounds = e.MarginBounds;
            double scale = Math.Min((double)bounds.Width / image.Width, (double)bounds.Height / image.Height);
            var size = new Size((int)(image.Width * scale), (int)(image.Height * scale));
            var location = Center ? new Point(bounds.X + (bounds.Width - size.Width) / 2, bounds.Y + (bounds.Height - size.Height) / 2) : bounds.Location;
            image.Draw(e.Graphics, new Rectangle(location, size));
            e.HasMorePages = page < Images.Length;
        }
    }
}
