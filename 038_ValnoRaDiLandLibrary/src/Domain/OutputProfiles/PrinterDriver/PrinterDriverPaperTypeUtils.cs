using System;
using ValnoRa.DiLand.Interfaces;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver
{
    /// <summary>
    /// Converts between the domain paper types and the printer drivers' ones by member name; a
    /// type the other side lacks becomes Undefined.
    /// </summary>
    public static class PrinterDriverPaperTypeUtils
    {
        public static PrinterDriverPaperType ConvertToPrinterDriverPaperType(this PaperType paperType)
        {
            PrinterDriverPaperType result;
            return Enum.TryParse(paperType.ToString(), out result) ? result : PrinterDriverPaperType.Undefined;
        }

        public static PaperType ConvertPrinterDriverPaperTypeToPaperType(this PrinterDriverPaperType paperType)
        {
            PaperType result;
            return Enum.TryParse(paperType.ToString(), out result) ? result : PaperType.Undefined;
        }
    }
}
