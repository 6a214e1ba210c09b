using LanleDor;

namespace LanleDor
{
    /// <summary>
    /// Value type: copies returned by GetInformations do not share edits.
    /// </summary>
    public struct LanleDorInformations
    {
        public string AndroidWifiSmartphoneApplicationLogo;
        public string AndroidWifiSmartphoneApplicationName;
        public string AndroidWifiSmartphoneApplicationQRCode;
     
        public string AppleWifiSmartphoneApplicationLogo;
        public string AppleWifiSmartphoneApplicationName;
        public string AppleWifiSmartphoneApplicationQRCode;

        public string WifiHotFolderPath;
        public string WifiSSID;

        public string MachineName;
        /// <summary>
        /// Kept for older readers; new code reads MachineType.
        /// </summary>
        public string MachineModel; // Deprecated : use MachineType instead
        public string MachineType; // KI44 or KI42
    }

    /// <summary>
    /// Paper type.
    /// </summary>
    public enum PaperType
    {
        /// <summary>
        /// Glossy is zero and is the default paper type.
        /// </summary>
        Glossy, Matte
    }

    /// <summary>
    /// Status of a print job.
    /// </summary>
    public enum PrintJobStatus
    {
        /// <summary>
        /// Jobs move from ToStart to Printing to Printed.
        /// </summary>
        ToStart, Printing, Printed
    }
}

/// <summary>
/// Global-namespace interface, distinct from LanleDor.IPaymentService.
/// </summary>
public interface IPaymentService
{
    /// <summary>
    /// Reads the current ticket pair without changing it.
    /// </summary>
    TicketInfo GetTicketInfo();
    /// <summary>
    /// Advances the ticket counters and returns the new values.
    /// </summary>
    TicketInfo IncreaseTicketInfo();
}
