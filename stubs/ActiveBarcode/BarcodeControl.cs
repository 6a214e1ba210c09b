// Stand-in for the ActiveBarcode ActiveX control (an OCX that can't be had, and there is no COM
// here): keeps the properties the AxBarcode wrapper sets and renders Data Matrix codes through
// ZXing.Net. The caption (ShowText) is not drawn.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using BARCODELib;
using ZXing;
using ZXing.Datamatrix;
using ZXing.Rendering;

namespace ActiveBarcode
{
    public class BarcodeControl
    {
        public Color BackColor = Color.White;
        public TypeConstants Type;
        public string Text = string.Empty;
        public bool ShowText = true;

        /// <summary>
        /// Writes the code as a PNG of the given size and returns 0. GS1 types take the control's
        /// notation, "(AI)data" with "&lt;FNC1&gt;" between elements; types other than Data Matrix
        /// throw NotSupportedException.
        /// </summary>
        public short SaveAsPNGBySize(string path, int width, int height)
        {
            bool gs1 = Type >= TypeConstants.CODEGS1DATAMATRIX && Type <= TypeConstants.CODEGS1DATAMATRIX144X144 && Type != TypeConstants.CODENONE;
            if (!gs1 && Type != TypeConstants.CODEDATAMATRIX && (Type < TypeConstants.CODEDATAMATRIXSQUARE || Type > TypeConstants.CODEDATAMATRIX144X144))
                throw new NotSupportedException("Barcode type " + Type + " is not rendered by this stand-in.");
            string text = gs1 ? Regex.Replace(Text, @"\((\d+)\)", "$1").Replace("<FNC1>", "\u001d") : Text;
            // ZXing puts the leading FNC1 of GS1 only with compact encoding; a margin of 2 modules is the quiet zone.
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.DATA_MATRIX,
                Renderer = new BitmapRenderer { Background = BackColor },
                Options = new DatamatrixEncodingOptions { Width = width, Height = height, Margin = 2, GS1Format = gs1, CompactEncoding = true }
            };
            using (Bitmap bitmap = writer.Write(text))
                bitmap.Save(path, ImageFormat.Png);
            return 0;
        }
    }
}
