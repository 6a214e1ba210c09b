/*
 * Declares the result codes and interop structs for a native print SDK. These cover parameter
 * blocks for printing and image effects, plus blocks for status, media, IDs, paper remaining and
 * firmware strings. No struct has a StructLayout attribute, so sequential layout and the ANSI
 * character set apply. Field order therefore fixes offsets, private reserved fields still take
 * space, and ByValTStr and ByValArray fields are stored inline at their SizeConst length. IntPtr
 * fields hold raw native addresses, which makes some struct sizes differ between 32-bit and 64-bit
 * processes.
 */
namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBXPM
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// Values match, member by member, the Result enum of the namespace that holds
    /// CPMPrinterParams. It is still a distinct type, so codes move between the two only by cast.
    /// </summary>
    public enum Result
    {
        Error_DeviceNotFound = 100,
        Error_FuncParamError = 0xc9,
        Error_HeatError = 0x3f3,
        Error_InvalidParam = 0x3e8,
        Error_JinvalidParam = 0x514,
        Error_JLastJobError = 0x51f,
        Error_JNoJob = 0x532,
        Error_JPaperSizeIllegal = 0x51e,
        Error_JStatusIllegal = 0x533,
        Error_JTimeout = 0x528,
        Error_JUSBInterrupt = 0x52a,
        Error_JjobCancel = 0x529,
        Error_LUTError = 0xce,
        Error_MechaError = 0x44f,
        Error_MemAllocError = 0xca,
        Error_NoError = 0,
        Error_NoScrapBox = 0x457,
        Error_NotSupported = 0x3fa,
        Error_PaperEnd = 0x3ea,
        Error_PaperJam = 0x3eb,
        Error_PaperRemain = 0x3f8,
        Error_PaperSheetIllegal = 0x3ee,
        Error_PaperSizeIllegal = 0x3f0,
        Error_PortBusy = 0x68,
        Error_PrintingTurnOff = 0x452,
        Error_PrintParamError = 0xcc,
        Error_PrinterError = 0x455,
        Error_PrintingDoorOpen = 0x458,
        Error_SheetCassetIllegal = 0x3f7,
        Error_SheetEnd = 0x3e9,
        Error_SheetError = 0x459,
        Error_SheetJam = 0x3ec,
        Error_SheetRemain = 0x3f9,
        Error_Something = 1,
        Error_Timeout = 0xcb,
        Error_DoorOpen = 0x3f5,
        Error_UnusableSheet = 0x3f6,
        Error_Busy = 0x65,
        Error_Printing_Busy = 0x66,
    }

    /// <summary>
    /// Ten inline 6-character ANSI buffers make 60 bytes. Each string holds at most 5 characters,
    /// because ByValTStr keeps room for a terminating null and cuts longer managed values.
    /// </summary>
    public struct CP90FWInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=6)]
        public string version_info1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=6)]
        public string version_info2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=6)]
        public string version_info3;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=6)]
        public string version_info4;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=6)]
        public string version_info5;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=6)]
        public string version_info6;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=6)]
        public string version_info7;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=6)]
        public string version_info8;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=6)]
        public string version_info9;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=6)]
        public string version_info10;
    }

    /// <summary>
    /// Four 4-byte fields make 16 bytes. reserved3 stays so the struct keeps that size.
    /// </summary>
    public struct CP9StatusInfo
    {
        public int printerStatus;
        public int detail;
        public int detail2;
        private uint reserved3;
    }

    /// <summary>
    /// Short fields alternate with IntPtr fields, so padding before each pointer aligns it to 4 or
    /// 8 bytes depending on bitness. For example, ver and three shorts end at 10, so pContTbl
    /// starts at 12 on 32-bit and at 16 on 64-bit. Only the addresses are copied, so whatever they
    /// point at must stay allocated while native code reads it.
    /// </summary>
    public struct CPAImageEffectParams
    {
        public int ver;
        public short ColorTable;
        public short DLLColorTabel;
        public short ContrastTabel;
        public IntPtr pContTbl;
        public short sharpness0;
        public IntPtr pSharpnessTbl;
        public short sharpness1;
        public short gamma;
        public short printMode;
        public short linesharpness;
        public IntPtr pGammaTbl;
        public short overcoatMode;
        public IntPtr pGammaTbl1;
        public IntPtr pGammaTbl2;
        public IntPtr pGammaTbl3;
        public IntPtr pGammaTbl4;
        public short backOverCoat;
        public short sharpnessH;
        public short sharpnessV;
        public short lut;
        public short autoContrast;
    }

    /// <summary>
    /// ver, flags1, reserved1, printPixel and nine shorts through reserved4 end at offset 34.
    /// pSComment1 therefore starts at 36 in a 32-bit process and at 40 in a 64-bit one. The comment
    /// pointers are bare addresses whose target memory the caller must keep alive.
    /// </summary>
    public struct CPAPrinterParams
    {
        public int ver;
        public int flags1;
        private int reserved1;
        public POINTS printPixel;
        public short sidePrint;
        public short printCount;
        public short overCoat;
        public short mirror;
        public short marginCut;
        public short multiCut;
        public short paperEject;
        public short sorterMove;
        private short reserved4;
        public IntPtr pSComment1;
        public IntPtr pSComment2;
        public short multipanel;
        public short printOut;
        public short InkSkip;
        public short printSide;
        public short fixSW;
        public short flipside;
        public short cutType;
        public short cutlist1;
        public short cutlist2;
        public short cutlist3;
        public short cutlist4;
        public short cutlist5;
        public short cutlist6;
        public short cutlist7;
        public short cutlist8;
        public short margincut1;
        public short margincut2;
        public short margincut3;
        public short margincut4;
        public short margincut5;
        public short margincut6;
        public short margincut7;
        public short margincut8;
        public short rewind;
        public short border;
        private short reserved5;
        private short reserved6;
        public short panoramaCombination;
        public short panoramaOverlap;
        public short panoramaClearance;
        public short panoramaOPOverlap;
    }

    /// <summary>
    /// Holds a native address, then an int, then an inline RECT of four ints. On 64-bit, rowBytes
    /// sits at 8 and bounds at 12, ending at 28, and the struct pads to 32. On 32-bit it is 24
    /// bytes.
    /// </summary>
    public struct CPDBandImageParams
    {
        public IntPtr baseAddr;
        public int rowBytes;
        public RECT bounds;
    }

    /// <summary>
    /// Three 256-entry byte arrays sit end to end, 768 bytes in all. Each managed array must be
    /// created with 256 elements before the struct is marshaled.
    /// </summary>
    public struct CPDContrastTable
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x100)]
        public byte[] r;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x100)]
        public byte[] g;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x100)]
        public byte[] b;
    }

    /// <summary>
    /// Same shape as CPDContrastTable but with 16-bit entries, so each channel is 512 bytes and the
    /// whole table is 1536.
    /// </summary>
    public struct CPDGammaTable
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x100)]
        public short[] r;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x100)]
        public short[] g;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x100)]
        public short[] b;
    }

    /// <summary>
    /// usbNo sits at 0, printerID at 2, serialNo's six one-byte ANSI chars at 4-9 and mediaType at
    /// 10, 12 bytes in all. serialNo is a raw array, not a string, so no trailing null is removed.
    /// </summary>
    public struct CPDIDinfo
    {
        public short usbNo;
        public short printerID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=6)]
        public char[] serialNo;
        public ushort mediaType;
    }

    public struct CPDMediaType
    {
        public short mediaType;
        public short mediaDetail;
        private short reserved2;
    }

    /// <summary>
    /// By default the bool marshals as a 4-byte Win32 BOOL. After the 2-byte restNum come 2 pad
    /// bytes, giving 8 bytes in all.
    /// </summary>
    public struct CPDPaperRemainParams
    {
        public ushort restNum;
        public bool isWarning;
    }

    /// <summary>
    /// Without a CPM1 member, Unknown takes the value 4 here.
    /// </summary>
    public enum FamilyPrinterModel
    {
        D90,
        D80,
        K60,
        D70,
        Unknown
    }

    /// <summary>
    /// Two shorts, 4 bytes, embedded inline in CPAPrinterParams. This differs from the int-based
    /// POINTS used with the W5 structs.
    /// </summary>
    public struct POINTS
    {
        public short x;
        public short y;
    }

    public enum PrinterStatus
    {
        PStatus_Ready,
        PStatus_Printing,
        PStatus_MechaInit,
        PStatus_FeedandCut
    }

    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>
    /// Matches the other SdkModels list except that 0x2e (46) has no member here. Casting 46 to
    /// this enum yields an unnamed value.
    /// </summary>
    public enum SdkModels
    {
        NotSupported = -1,
        FirstPrinterID = 1,
        CP8000D = 1,
        CP770D = 2,
        CP900D = 3,
        CP980D = 4,
        CP3020D = 5,
        CP900DID = 6,
        CP9000D = 14,
        CP9000AM = 15,
        CP3020DA = 19,
        CP3800D = 0x19,
        CP70D = 0x1f,
        CP707D = 0x20,
        CP707D_U = 0x21,
        CP707D_L = 0x22,
        CPK60D = 0x23,
        CPK606D = 0x24,
        CPK606D_U = 0x25,
        CPK606D_L = 0x26,
        CPD80D = 0x2c,
        CP90D = 0x2d,
        CPW5000D = 50,
        CP9500DS = 0x83,
        CP9600DZS = 0x8d,
        CP9550DZS = 0x97,
        CP9550DZU = 0x9c,
        CP9800DZS = 170,
        CP9800DZU = 0xad,
        CP9800DZA = 0xae,
        CP9820DZS = 180,
        CP9820DZSU = 0xb5,
        CP9820DZSL = 0xb6,
        CP9820DZA = 0xb7,
        CP9820DZAU = 0xb8,
        CP9820DZAL = 0xb9,
        SORTER = 0x3e8,
        CP70DWS = 0x834,
        CP707DWS = 0x835,
        CP707DWS_U = 0x836,
        CP707DWS_L = 0x837,
        CP70DWU = 0x848,
        CP707DWU = 0x849,
        CP707DWU_U = 0x84a,
        CP707DWU_L = 0x84b,
        CP70DWA = 0x852,
        CP707DWA = 0x853,
        CP707DWA_U = 0x854,
        CP707DWA_L = 0x855,
        CPK60DWS = 0x85c,
        CPK606DWS = 0x85d,
        CPK606DWS_U = 0x85e,
        CPK606DWS_L = 0x85f,
        CPD80DWS = 0x8fc,
        CP90DWSL = 0x962
    }
}
