/*
 * Gives its base driver a new SLD700EmulatorNativeMethods, so native calls reach
 * PSM_SDKLib_Emu.dll.
 */
using ValnoRa.DiLand.Interfaces;
namespace Epson_A
{
    public class SLD700EmulatorPrinterDriver : EpsonAPrinterDriver
    {
        public SLD700EmulatorPrinterDriver()
            : base(new SLD700EmulatorNativeMethods())
        {
        }
    }
}
