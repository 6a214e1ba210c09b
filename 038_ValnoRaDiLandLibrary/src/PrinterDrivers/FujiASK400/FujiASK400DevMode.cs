using System.Drawing.Printing;
using System.Linq;

namespace ValnoRa.DiLand.Library.PrinterDrivers.FujiASK400
{
    /// <summary>
    /// The print settings of an ASK-400 spool job. The standard DEVMODE fields (paper, orientation,
    /// resolution) go onto the PrintDocument; the driver's private fields (finish, cut, colour
    /// adjustments) belong to the device's own driver and stand here as values only.
    /// </summary>
    public static class FujiASK400DevMode
    {
        public struct PRINT_SETTING
        {
            public short PaperSize;
            public short Orientation;
            public short PrintQuality;
            public short YResolution;
            public int ICMMethod;
            public int Border;
            public int Sharpness;
            public int ColorAdjustment;
            public int AdjGammaR;
            public int AdjGammaG;
            public int AdjGammaB;
            public int AdjBrightnessR;
            public int AdjBrightnessG;
            public int AdjBrightnessB;
            public int AdjContrastR;
            public int AdjContrastG;
            public int AdjContrastB;
            public int AdjChroma;
            public int PrintRetry;
            public int Cut2inch;
            public int OvercoatFinish;
        }

        /// <summary>
        /// Orientation 2 is landscape; the paper is the printer's paper with that DEVMODE code.
        /// </summary>
        public static void PrintSetting(string printerName, PRINT_SETTING settings, ref PrintDocument printDocument)
        {
            printDocument.PrinterSettings.PrinterName = printerName;
            PageSettings page = printDocument.DefaultPageSettings;
            page.Landscape = settings.Orientation == 2;
            System.Drawing.Printing.PaperSize paper = printDocument.PrinterSettings.PaperSizes.Cast<System.Drawing.Printing.PaperSize>().FirstOrDefault(x => x.RawKind == settings.PaperSize);
            if (paper != null)
                page.PaperSize = paper;
            page.PrinterResolution = new PrinterResolution { Kind = PrinterResolutionKind.Custom, X = settings.PrintQuality, Y = settings.YResolution };
        }
    }
}
