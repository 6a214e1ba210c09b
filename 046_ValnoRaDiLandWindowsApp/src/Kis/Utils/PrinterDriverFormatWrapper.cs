/*
 * Converts print formats between the LanleDor model and the app's PrinterDriverFormat through
 * explicit casts, and holds the driver-side value in a wrapper property that only the class can
 * set. Converting to the driver adds 3 mm to each dimension and rounds up, while converting back
 * copies the padded sizes unchanged.
 */
using System;
using System.Linq;
using ValnoRa.DiLand.Interfaces;

namespace ValnoRa.DiLand.WindowsApp.Kis.Utils
{
  public class PrinterDriverFormatWrapper
  {
    #region Properties
    public PrinterDriverFormat PrinterDriverFormat { get; private set; }
    #endregion    
    
    #region Constructors
    public PrinterDriverFormatWrapper(PrinterDriverFormat driverFormat)
    {
      this.PrinterDriverFormat = driverFormat;
    }
    #endregion

    #region Conversion
    public static explicit operator PrinterDriverFormatWrapper(LanleDor.PrintFormat kisFormat)
    {
      // Width 150 and Height 100 become MinWidth and MaxWidth 153 and Height 103. A format with no
      // remaining paper is marked unavailable, and PrintsPerSheet below 1 is raised to 1. Name and
      // Id both take the format string.
      var driverFormat = new PrinterDriverFormat
      {
        DpiX = (int)kisFormat.DpiX,
        DpiY = (int)kisFormat.DpiY,
        HeightInMm = (int)Math.Ceiling(kisFormat.Height + 3),
        MinWidthInMm = (int)Math.Ceiling(kisFormat.Width + 3),
        MaxWidthInMm = (int)Math.Ceiling(kisFormat.Width + 3),
        IsAvailable = kisFormat.RemainingPaper > 0,
        Name = kisFormat.Format,
        Id = kisFormat.Format,
        RemainingQuantity = kisFormat.RemainingPaper,
        PrintsPerSheet = Math.Max(1, kisFormat.PrintsPerSheet)
      };
      driverFormat.PaperTypes.Add(new PrinterDriverSupportedPaperType
      {
        IsAvailable = true,
        PaperType = PrinterDriverPaperType.Glossy
      });
      return new PrinterDriverFormatWrapper(driverFormat);
    }

    public static explicit operator LanleDor.PrintFormat(PrinterDriverFormatWrapper driverFormat)
    {
      // Dpi values are not copied back, and the sizes keep the 3 mm padding, so a width of 150
      // comes back as 153.
      return new LanleDor.PrintFormat
      {
        Height = driverFormat.PrinterDriverFormat.HeightInMm,
        Width = driverFormat.PrinterDriverFormat.MinWidthInMm,
        RemainingPaper = driverFormat.PrinterDriverFormat.RemainingQuantity,
        Format = driverFormat.PrinterDriverFormat.Name,
        PrintsPerSheet = driverFormat.PrinterDriverFormat.PrintsPerSheet
      };
    }
    #endregion
  }
}
