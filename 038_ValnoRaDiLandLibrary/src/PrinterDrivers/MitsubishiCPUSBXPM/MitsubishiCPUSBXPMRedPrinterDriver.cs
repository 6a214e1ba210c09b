/*
 * Supplies the "Red" variant of the native method set to the shared base driver, which provides
 * all other driver behaviour.
 */
#region USINGS


#endregion

namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBXPM
{
    public class MitsubishiCPUSBXPMRedPrinterDriver : MitsubishiCPUSBXPMPrinterDriver
    {
        #region METHODS

        protected override MitsubishiCPUSBXPMNativeMethodsBase GetNativeMethods()
        {
            return new MitsubishiCPUSBXPMNativeMethodsRed();
        }

        #endregion
    }
}
