using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Calmelio
{
    /// <summary>
    /// Questa classe si occupa di creare il testo per il layout fotolibro Boutique 2012
    /// </summary>
    static class CalmelioGdiPlusHelper
    {
        /// <summary>
        /// Questa funzione salva su file il bitmap che contiene il disegno del testo sovrapposto così come configurato con i parametri passati alla funzione
        /// </summary>   
        public static void CreatePhotoAlbumText(string line1, string line2, string fileName)
        {
            // 4.5 mm at 254 dpi is about 45 pixels high per line.
            float size = 4.5f;

            StringFormat format = new StringFormat(StringFormat.GenericTypographic);
            format.Alignment = StringAlignment.Near;

            using (Font engineFont = CreateEngineFont(size))
            {
                SizeF measuredSize;
                float lineHeight;

                // A throwaway 1000x1000 bitmap at the output resolution is used only to measure
                // line1 and the line height with that DPI.
                using (Bitmap bitmap = new Bitmap(1000, 1000))
                {
                    bitmap.SetResolution(254, 254);

                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        measuredSize = g.MeasureString(string.IsNullOrEmpty(line1) ? line2 : line1, engineFont, bitmap.Width, format);
                        lineHeight = engineFont.GetHeight(g);
                    }
                }


                // Width follows line1 (line2 when line1 is empty), so a longer line2 is clipped; height is fixed at 107
                // pixels at 254 dpi.
                using (Bitmap bmpResized = new Bitmap((int)measuredSize.Width,107))
                {
                    bmpResized.SetResolution(254, 254);

                    using (Graphics g = Graphics.FromImage(bmpResized))
                    {
                        g.Clear(System.Drawing.Color.White);
                        using (Brush b = new SolidBrush(System.Drawing.Color.FromArgb(75, 75, 75)))
                        {
                            g.DrawString(line1, engineFont, b, new PointF(0, 0), format);
                            // line2 is placed against the bottom edge, one line height above it.
                            g.DrawString(line2, engineFont, b, new PointF(0, bmpResized.Height - lineHeight), format);
                        }
                    }

                    bmpResized.Save(fileName, ImageFormat.Png);
                }
            }
        }

        private static Font CreateEngineFont(float size)
        {
            Font font = new Font("ITC Franklin Gothic Std Book", size, GraphicsUnit.Millimeter);
            if (font.Name == "ITC Franklin Gothic Std Book")
                return font;
            font.Dispose();
            return new Font("Times New Roman", size, GraphicsUnit.Millimeter);
        }
    }
}
