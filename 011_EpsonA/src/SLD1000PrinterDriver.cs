/*
 * Specializes the base printer driver for this model: supplies the D1000 native bindings, the
 * paper-type file, a 50 mm minimum height and the capability field string.
 */
using System;

namespace Epson_A
{
    public class SLD1000PrinterDriver : EpsonAPrinterDriver
    {

        public SLD1000PrinterDriver()
            : base(new SLD1000NativeMethods())
        {
        }

        public override string GetFields()
        {
            return "SupportsGlossy+SupportsMatte+SupportsLuster,DisableICMMethod";
        }

        protected override int GetMinHeightInMm()
        {
            return 50;
        }

        protected override string GetPaperTypesFileName()
        {
            return "Epson_D1000.xml";
        }

        protected override int GetPixelToTenthsOfMmSafeValue()
        {
            return 0;
        }

        /// <summary>
        /// The result is truncated toward zero, then the safe value is subtracted. Example: 600
        /// pixels at 300 dpi gives 600 × 254 / 300 = 508 tenths of a millimetre, minus 0.
        /// </summary>
        protected override double PixelToTenthsOfMm(int pixels, double dpi)
        {
            return (int)Math.Truncate((pixels * 254d) / dpi) - this.GetPixelToTenthsOfMmSafeValue();
        }
    }
}
