using System.Runtime.InteropServices;

namespace Epson_A
{
    /// <summary>
    /// Structures the SDK entry points and callbacks take. Only the fields the driver reads or
    /// writes are declared; the information blocks it never asks for stay empty.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PSM_SDKINSTANCEINFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string SDKVersion;
        public uint FunctionBit;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PSM_PRINTERSTATUS
    {
        public PSM_STATUS Status;
    }

    /// <summary>
    /// Drawing rectangle of a print request, in tenths of a millimetre.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PSMRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// One entry of the buffer PSM_EnumRegisteredPrinters fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PSM_REGISTEREDPRINTER
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string PrinterName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string SerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string UsbID;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PSM_EVENTINFO
    {
        public int PrinterHandle;
        public int EventCode;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PSM_PRINTCOMPLETIONINFO
    {
        public int PrinterHandle;
        public uint JobID;
        public uint PrintID;
        public PSM_PRINT_COMPLETE_RESULT Result;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PSM_PRINTCOMPLETIONINFO_EX
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PSM_MAINTENANCECOMPLETEINFO
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PSM_INITIALIZECOMPLETEINFO
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PSM_OPTIONAL_PRINT_DRAW_INFO
    {
    }

    /// <summary>
    /// Loaded roll: the paper product code, the width in mm and the remaining quantity.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class PSM_INFO_PAPER
    {
        public int PaperType;
        public int PaperWidth;
        public int PaperRemaining;
    }

    /// <summary>
    /// Remaining ink per cartridge, indexed by PSM_INK_ID.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class PSM_INFO_INKCARTRIDGE
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public int[] Remaining = new int[8];
    }

    [StructLayout(LayoutKind.Sequential)]
    public class PSM_INFO_TOTALNUMBERPRINT
    {
        public int TotalNumberPrint;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class PSM_INFO_PAPER_2
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public class PSM_INFO_PRINTER
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public class PSM_INFO_MAINTENANCETANK
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public class PSM_INFO_FIRMWAREVESION
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public class PSM_INFO_PACK1
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public class PSM_PRINTING_INFO
    {
    }
}
