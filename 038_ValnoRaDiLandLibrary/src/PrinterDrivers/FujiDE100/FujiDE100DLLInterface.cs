using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.Library.PrinterDrivers.FujiDE100
{
    /// <summary>
    /// Declaration order is not numeric order: FineArtMatte is 4, and 6 to 9 are unused. No member
    /// is 0, so default(Surface) has no name.
    /// </summary>
    public enum Surface
    {
        Glossy = 1,
        Matte = 2,
        Lustre = 3,
        Silk = 5,
        Pearl = 10,
        Sticker = 11,
        FineArtMatte = 4,
        TransferPaper = 13,
        CanvasTexture = 12,
        PhotoMatte = 14,
        GlossyThick = 15
    }

    /// <summary>
    /// The numbers do not rank severity: SoftwareError (4) is marked unable to operate, yet it is
    /// higher than Warning (3). Do not compare levels with &lt; or &gt;.
    /// </summary>
    public enum ErrorLevel
    {
        SystemError = 1,    // Unable to Operate or Cancel jobs
        Error = 2,          // Unable to Operate
        Warning = 3,        // Possibly unable to operate
        SoftwareError = 4,  // Unable to Operate
        Information = 5,
    }

    public enum E_PIF_RESULT
    {
        /// <summary>
        /// Zero is the only OK code, so every nonzero result is one of the other outcomes.
        /// </summary>
        ePIF_OK = 0,
        ePIF_TIMEOUTERR = 1,
        ePIF_BADPARAM = 2,
        ePIF_FIOERR = 3,
        ePIF_BADALLOC = 4,
        ePIF_REJECT = 5
    }

    /// <summary>
    /// No member has the value 1, so a returned 1 casts to an unnamed PrintStatus and
    /// Enum.IsDefined reports false for it.
    /// </summary>
    public enum PrintStatus
    {
        NotPrinting = 0,
        Complete = 2,
        Error = 3,
        Canceled = 4
    }

    /// <summary>
    /// This structure contains event information.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ST_EVENT_INFO
    {
        /// <summary>
        /// This is a device ID of internal use.
        /// </summary>
        public char machineID;
        /// <summary>
        /// This is device status information notified by the firmware.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string warningCode;
        /// <summary>
        /// This is the first line of error message sent from a device.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string errorString1;
        /// <summary>
        /// This is the second line of error message sent from a device.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string errorString2;
        /// <summary>
        /// This is the third line of error message sent from a device.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string errorString3;
        /// <summary>
        /// This is a code that indicates the notified error level.
        /// </summary>
        public UInt32 errorLevel;
        /// <summary>
        /// This is an error number sent from a device.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string errorNo;
        /// <summary>
        /// This is the first display option.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string buttonString1;
        /// <summary>
        /// This is the second display option.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string buttonString2;
        /// <summary>
        /// This is the third display option.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string buttonString3;
        /// <summary>
        /// This is the fourth display option.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string buttonString4;
        /// <summary>
        /// This is a code that indicates an error solution that can be notified to users.
        /// </summary>
        public UInt32 recovery;
        /// <summary>
        /// This is data that indicates the error reason, etc.
        /// </summary>
        public UInt32 buffer2;
        /// <summary>
        /// This is data that indicates the target printer of an error, etc.
        /// </summary>
        public UInt32 buffer3;
        /// <summary>
        /// This is data that indicates a device-specific error, etc.
        /// </summary>
        public UInt32 buffer4;
    }
}
