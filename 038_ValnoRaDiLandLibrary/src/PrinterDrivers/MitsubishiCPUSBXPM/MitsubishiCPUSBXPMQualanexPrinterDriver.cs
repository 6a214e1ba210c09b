#region USINGS


#endregion

namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBXPM
{
    public class MitsubishiCPUSBXPMQualanexPrinterDriver : MitsubishiCPUSBXPMPrinterDriver
    {
        #region METHODS

        /// <summary>
        /// Returns the Qualanex native methods; all other behaviour comes from the shared base
        /// driver.
        /// </summary>
        protected override MitsubishiCPUSBXPMNativeMethodsBase GetNativeMethods()
        {
            return new MitsubishiCPUSBXPMNativeMethodsQualanex();
        }

        #endregion
    }
}
