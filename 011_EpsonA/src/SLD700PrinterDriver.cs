namespace Epson_A
{
    /// <summary>
    /// SL-D700 driver: the shared driver logic over the PSM_SDKLib.dll bindings, with the base
    /// class's paper-type file, formats and fields.
    /// </summary>
    public class SLD700PrinterDriver : EpsonAPrinterDriver
    {
        public SLD700PrinterDriver()
            : base(new SLD700NativeMethods())
        {
        }
    }
}
