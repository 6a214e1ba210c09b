/*
 * Declares the result codes and interop structs for a second native print SDK. The W5-prefixed
 * blocks carry IDs, media, counters, status, job status, version strings and error history, and
 * W5PrintDataParams describes a print job. With no StructLayout attribute, sequential layout and
 * ANSI characters apply, so field order and each SizeConst fix the native size. Result, POINTS and
 * RECT share names with types in the other driver namespaces but not their values or sizes.
 */
namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPW5000DW
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Codes differ from the other Result enums. Device-not-found is 0x100 (256) here against 100
    /// there. The bands run 0x100-0x104, 0x201-0x205 (513-517), 0x1008 and 0x1018 (4104, 4120),
    /// 0x1330-0x1331 (4912-4913) and 0x1400-0x1402 (5120-5122). Translate between enums by name,
    /// not by number.
    /// </summary>
    public enum Result
    {
        Error_NoError = 0,
        Error_Something = 1,
        Error_DeviceNotFound = 0x100,
        Error_Busy = 0x101,
        Error_Printing_Busy = 0x102,
        Error_PortBusy = 0x104,
        Error_FuncParamError = 0x201,
        Error_MemAllocError = 0x202,
        Error_Timeout = 0x203,
        Error_PrintParamError = 0x204,
        Error_MenuError = 0x205,
        Error_PaperSizeIllegal = 0x1008,
        Error_NotSupported = 0x1018,
        Error_JNoJob = 0x1330,
        Error_JStatusIllegal = 0x1331,
        Error_FWVersion = 0x1400,
        Error_FileRead = 0x1401,
        Error_FileSize = 0x1402,
    }

    /// <summary>
    /// Two ints make 8 bytes, twice the size of the short-based POINTS elsewhere.
    /// </summary>
    public struct POINTS
    {
        public int X;
        public int Y;
    }

    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>
    /// Ten inline 256-character buffers make 2560 bytes. Each entry keeps at most 255 characters,
    /// because ByValTStr reserves the last slot for a null.
    /// </summary>
    public struct W5ErrorHistory
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x100)]
        public string error_info1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x100)]
        public string error_info2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x100)]
        public string error_info3;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x100)]
        public string error_info4;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x100)]
        public string error_info5;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x100)]
        public string error_info6;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x100)]
        public string error_info7;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x100)]
        public string error_info8;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x100)]
        public string error_info9;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x100)]
        public string error_info10;
    }

    /// <summary>
    /// serialNo is an 8-character buffer holding up to 7 characters. Layout is usbNo 0, printerID
    /// 2, serialNo 4-11 and donorType 12, 14 bytes in all.
    /// </summary>
    public struct W5IDinfo
    {
        public short usbNo;
        public short printerID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=8)]
        public string serialNo;
        public ushort donorType;
    }

    /// <summary>
    /// Mixed ushort and uint fields force padding. paperCode spans 6-17 and slotNumber ends at 22,
    /// so two pad bytes put donorBlock1 at 24. donorSlitCut at 32 takes two more pad bytes before
    /// donorBlock9 at 36, and the reserved pair ends the struct at 52 bytes.
    /// </summary>
    public struct W5MediaInfo
    {
        public ushort donorType;
        public ushort donorCode;
        public ushort donorRemain;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=12)]
        public string paperCode;
        public ushort paperRemain;
        public ushort slotNumber;
        public uint donorBlock1;
        public uint donorBatchID;
        public ushort donorSlitCut;
        public uint donorBlock9;
        public uint donorBlock10;
        public uint donorDateCode;
        private ushort reserved1;
        private ushort reserved2;
    }

    /// <summary>
    /// Stores the image bounds as four flat ints rather than a RECT. The ten shorts before baseAddr
    /// end at 20, so the pointer sits at 20 in a 32-bit process and at 24 in a 64-bit one after 4
    /// pad bytes. Only the address is copied, so the buffer must stay allocated while native code
    /// reads it.
    /// </summary>
    public struct W5PrintDataParams
    {
        public short ver;
        public ushort printPixelX;
        public ushort printPixelY;
        public short printSide;
        public short fixSW;
        public short overCoat;
        public short overCoatText;
        public short backOverCoat;
        public short printCount;
        public short flipside;
        public IntPtr baseAddr;
        public int boundsLeft;
        public int boundsTop;
        public int boundsRight;
        public int boundsBottom;
        public short cutType;
        public short cutlist1;
        public short cutlist2;
        public short colorTbl;
        public short sharpnessH;
        public short sharpnessV;
        public short speed;
        private short reserved3;
        private short reserved4;
        private short reserved5;
        private short reserved6;
        private short reserved7;
        private short reserved8;
        private short reserved9;
        private short reserved10;
    }

    /// <summary>
    /// Eight 4-byte ints make 32 bytes, three of them reserved.
    /// </summary>
    public struct W5PrinterCountInfo
    {
        public int headTotalPrintCount;
        public int numberofPrintingSheet1;
        public int numberofPrintingSheet2;
        public int ccutNumber;
        public int vcutNumber;
        private int reserved1;
        private int reserved2;
        private int reserved3;
    }

    /// <summary>
    /// Eleven inline 8-character buffers make 88 bytes. The four private reserved ones are still
    /// marshaled, so removing them would shrink the struct.
    /// </summary>
    public struct W5PrinterInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=8)]
        public string version_info1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=8)]
        public string version_info2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=8)]
        public string version_info3;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=8)]
        public string version_info4;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=8)]
        public string version_info5;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=8)]
        public string iSerialNo;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=8)]
        public string modelName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=8)]
        private string reserved1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=8)]
        private string reserved2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=8)]
        private string reserved3;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=8)]
        private string reserved4;
    }

    /// <summary>
    /// Four 10-character buffers make 40 bytes, and version_info keeps up to 9 characters.
    /// </summary>
    public struct W5SDKInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=10)]
        public string version_info;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=10)]
        private string reserved1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=10)]
        private string reserved2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=10)]
        private string reserved3;
    }

    /// <summary>
    /// Four public ints and three reserved uints make 28 bytes.
    /// </summary>
    public struct W5StatusInfo
    {
        public int printerStatus;
        public int detail1;
        public int detail2;
        public int errorRecoveryInfo;
        private uint reserved1;
        private uint reserved2;
        private uint reserved3;
    }

    /// <summary>
    /// Five ints make 20 bytes, the last two reserved.
    /// </summary>
    public struct W5StatusJobInfo
    {
        public int jobStatus1;
        public int jobStatus2;
        public int jobStatus3;
        private int reserved1;
        private int reserved2;
    }
}
