using System;
using System.Windows;

namespace ValnoRa.Base.Utils
{
  public static class MeasureUtils
  {
    #region "Cm - Pixel"

    /// <summary>
    /// Transforms cm as double to Pixel as double
    /// </summary>
    /// <param name="cm">Centimeters to convert</param>
    /// <param name="dpi">Pass Printer, ScreenAndDevice.Screen</param>
    public static double ConvertCmToPixel(double cm, int dpi)
    {
      // There are 2.54 cm per inch, so 1 cm at 300 dpi is about 118.1 pixels.
      return (System.Convert.ToDouble(cm) / 2.54) * dpi;
    }

    /// <summary>
    /// Transforms cm as double to Px as double
    /// </summary>
    /// <param name="cm">Centimeters to convert</param>
    public static double ConvertCmToPx(double cm)
    {
      // 96 is the density of device-independent pixels, so 2.54 cm gives exactly 96 px.
      return (System.Convert.ToDouble(cm) / 2.54) * 96;
    }

    #endregion

    #region "Inches - Px"

    /// <summary>
    /// Transforms Inches (double) to Pixel (Double)
    /// </summary>
    public static double ConvertInchesToPx(double inches)
    {
      return (System.Convert.ToDouble(96) * inches);
    }

    #endregion

    #region "Mm - Pixel"

    /// <summary>
    /// Transforms Milimeter (Double) in Pixel (Int)
    /// </summary>
    /// <param name="mm"></param>
    /// <param name="dpi">Pass Printer, ScreenAndDevice.Screen</param>
    public static int ConvertMmToPixel(double mm, int dpi)
    {
      // Convert.ToInt32 rounds to the nearest integer, with halves going to even. 25.4 mm at 300
      // dpi gives 300.
      return Convert.ToInt32(((double)mm / 25.4) * dpi);
    }

    /// <summary>
    /// Transforms Millimeters (Double) to Px (Double)
    /// </summary>
    public static double ConvertMmToPx(this double mm)
    {
      return (System.Convert.ToDouble(mm) / 25.4) * 96;
    }

    #endregion

    #region "Px - Pixel"

    /// <summary>
    /// Transforms Pixel value (Double) in Device Independ Pixel (Double)
    /// </summary>
    public static double ConvertPixelToPx(this double pixel, int dpi)
    {
      // Converts device pixels to 96-dpi units: 300 pixels at 300 dpi are 96 px.
      return (pixel * 96 / dpi);
    }

    /// <summary>
    /// Transform Px value (Double) in Pixel (Double)
    /// </summary>
    public static double ConvertPxToPixel(this double px, int dpi)
    {
      // Converts 96-dpi units to device pixels: 96 px at 300 dpi are 300 pixels.
      return (px * dpi / 96);
    }

    #endregion

    #region "Px - Inches"

    public static double ConvertPxToInches(double px)
    {
      return (px / 96);
    }

    #endregion

    #region "Px - Mm"

    /// <summary>
    /// Converte Pixel Px (Double) in Millimetri (Double)
    /// </summary>
    /// <param name="px">Valore di Pixel da convertire</param>
    public static double ConvertPxToMm(this double px)
    {
      // 96 px is one inch, so 96 px gives 25.4 mm.
      return (px / 96) * 25.4;
    }

    #endregion

    #region "Size conversion"

    /// <summary>
    /// Converte un size 'device independant' pixel nel sistema di un device avente una determinata dipi
    /// x e unadipi y
    /// </summary>
    public static Size ConvertSizeInPxToPixel(Size sizeInPx, int dpiX, int dpiY)
    {
      // Width and height are scaled separately because a device may have different horizontal and
      // vertical dpi.
      double width = ConvertPxToPixel(sizeInPx.Width, dpiX);
      double height = ConvertPxToPixel(sizeInPx.Height, dpiY);
      return new Size(width, height);
    }

    #endregion

    /// <summary>
    /// Maps any angle into 0..359: -90 becomes 270 and 450 becomes 90.
    /// </summary>
    public static int CoerceAngle(int angle)
    {
      while (angle < 0)
        angle += 360;
      return angle % 360;
    }

    /// <summary>
    /// True when the angle is not a multiple of 180, such as 90 or 270. False for 0, 180 or 360.
    /// </summary>
    public static bool IsAngleRotated(int angle)
    {
      return (angle%180 != 0);
    }
  }
}
