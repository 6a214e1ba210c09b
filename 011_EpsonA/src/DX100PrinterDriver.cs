/*
 * Gives its base driver a new DX100NativeMethods instance to carry out every native call.
 */
using ValnoRa.DiLand.Interfaces;
namespace Epson_A
{
    public class DX100PrinterDriver : EpsonAPrinterDriver
    {
        public DX100PrinterDriver()
            : base(new DX100NativeMethods())
        {
        }
    }
}
