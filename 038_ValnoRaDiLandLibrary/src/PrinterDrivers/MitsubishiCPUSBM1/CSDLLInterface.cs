/*
 * Declares structs for passing data to and from a native printer library: firmware version
 * strings, status, image-effect and printer parameters, band image buffers, lookup tables,
 * counters, and ID and media information. None has a StructLayout attribute, so each uses the C#
 * default of sequential layout with natural alignment and ANSI strings. Field order therefore
 * defines the native layout, and reordering, adding or removing a field, including a private
 * reserved one, shifts every field after it.
 */
using System;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBM1
{
    /// <summary>
    /// Ten fixed 6-byte ANSI string slots, 60 bytes in all. Each holds at most five characters plus
    /// the terminator, and a longer managed string is truncated when it is marshalled out.
    /// </summary>
    public struct CP90FWInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public String version_info1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public String version_info2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public String version_info3;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public String version_info4;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public String version_info5;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public String version_info6;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public String version_info7;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public String version_info8;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public String version_info9;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public String version_info10;
    }

    /// <summary>
    /// Four 4-byte fields give a 16-byte block. The private reserved3 fills the last four bytes, so
    /// the size stays at 16.
    /// </summary>
    public struct CP9StatusInfo
    {
        public Int32 printerStatus;
        public Int32 detail;
        public Int32 detail2;
        private UInt32 reserved3;
    }

    /// <summary>
    /// Int16 fields followed by IntPtr fields get padding up to pointer alignment, so sizes and
    /// offsets differ between 32-bit and 64-bit processes. For example, ContrastTabel ends at
    /// offset 10, and pContTbl then starts at 12 in a 32-bit process and at 16 in a 64-bit one.
    /// </summary>
    public struct CPAImageEffectParams
    {
        public Int32 ver;
        public Int16 ColorTable;
        public Int16 DLLColorTabel;
        public Int16 ContrastTabel;
        public IntPtr pContTbl;
        public Int16 sharpness0;
        public IntPtr pSharpnessTbl;
        public Int16 sharpness1;
        public Int16 gamma;
        public Int16 printMode;
        public Int16 linesharpness;
        public IntPtr pGammaTbl;
        public Int16 overcoatMode;
        public IntPtr pGammaTbl1;
        public IntPtr pGammaTbl2;
        public IntPtr pGammaTbl3;
        public IntPtr pGammaTbl4;
        public Int16 backOverCoat;
        public Int16 sharpnessH;
        public Int16 sharpnessV;
        public Int16 lut;
        public Int16 autoContrast;
    }

    /// <summary>
    /// The private reserved fields hold native slots between public ones, so they must stay even
    /// though nothing outside can set them. pSComment1 and pSComment2 are copied as raw addresses,
    /// so whatever memory they point to is kept alive by the caller, not by the marshaller.
    /// </summary>
    public struct CPAPrinterParams
    {
        public Int32 ver;
        public Int32 flags1;
        private Int32 reserved1;
        public POINTS printPixel;
        public Int16 sidePrint;
        public Int16 printCount;
        public Int16 overCoat;
        public Int16 mirror;
        public Int16 marginCut;
        public Int16 multiCut;
        public Int16 paperEject;
        public Int16 sorterMove;
        private Int16 reserved4;
        public IntPtr pSComment1;
        public IntPtr pSComment2;
        public Int16 multipanel;
        public Int16 printOut;
        public Int16 InkSkip;
        public Int16 printSide;
        public Int16 fixSW;
        public Int16 flipside;
        public Int16 cutType;
        public Int16 cutlist1;
        public Int16 cutlist2;
        public Int16 cutlist3;
        public Int16 cutlist4;
        public Int16 cutlist5;
        public Int16 cutlist6;
        public Int16 cutlist7;
        public Int16 cutlist8;
        public Int16 margincut1;
        public Int16 margincut2;
        public Int16 margincut3;
        public Int16 margincut4;
        public Int16 margincut5;
        public Int16 margincut6;
        public Int16 margincut7;
        public Int16 margincut8;
        public Int16 rewind;
        public Int16 border;
        private Int16 reserved5;
        private Int16 reserved6;
        public Int16 panoramaCombination;
        public Int16 panoramaOverlap;
        public Int16 panoramaClearance;
        public Int16 panoramaOPOverlap;
    }

    /// <summary>
    /// baseAddr is copied as a raw address, so the buffer it names must stay allocated and unmoved
    /// for as long as native code uses it.
    /// </summary>
    public struct CPDBandImageParams
    {
        public IntPtr baseAddr;
        public Int32 rowBytes;
        public RECT bounds;
    }

    /// <summary>
    /// Each channel is a 256-entry byte array laid out inline, so the struct spans 768 bytes with
    /// r, g and b in that order.
    /// </summary>
    public struct CPDContrastTable
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] r;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] g;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] b;
    }

    /// <summary>
    /// Ten Int32 fields, 40 bytes in all. Here reserved1 is public, unlike the private reserved
    /// fields in the other structs.
    /// </summary>
    public struct CPDCountInfo
    {
        public Int32 counter_totalPrintCount;
        public Int32 reserved1;
        public Int32 counter_headPrintCount;
        public Int32 counter_cutCount;
        public Int32 counter_info1;
        public Int32 counter_info2;
        public Int32 counter_info3;
        public Int32 counter_info4;
        public Int32 counter_info5;
        public Int32 counter_info6;
    }

    /// <summary>
    /// Has the same shape as CPDContrastTable but with Int16 entries, so each channel takes 512
    /// bytes and the whole table takes 1536.
    /// </summary>
    public struct CPDGammaTable
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Int16[] r;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Int16[] g;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Int16[] b;
    }

    /// <summary>
    /// serialNo holds six chars, and under the default ANSI charset each marshals as one byte.
    /// After the two Int16 fields (4 bytes) and those six bytes, mediaType lands at offset 10, for
    /// 12 bytes in all.
    /// </summary>
    public struct CPDIDinfo
    {
        public Int16 usbNo;
        public Int16 printerID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public char[] serialNo;
        public UInt16 mediaType;
    }

    public struct CPDMediaType
    {
        public Int16 mediaType;
        public Int16 mediaDetail;
        private Int16 reserved2;
    }

    /// <summary>
    /// isWarning marshals as a 4-byte Win32 BOOL by default, so it sits at offset 4 after restNum
    /// and two padding bytes, giving 8 bytes in all.
    /// </summary>
    public struct CPDPaperRemainParams
    {
        public UInt16 restNum;
        public Boolean isWarning;
    }

    public struct CPMImageEffectParams
    {
        public Int32 ver;
        public Int16 ColorTable;
        public Int16 DLLColorTable;
        public IntPtr pContTbl;
        public Int16 sharpness0;
        public Int16 sharpness1;
        public Int16 gamma;
        public Int16 printMode;
        public Int16 overcoatMode;
        /// <summary>
        /// reserved1 is public and spans 256 chars, which take 256 bytes under the default ANSI
        /// charset, between overcoatMode and the trailing Int16 fields.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public Char[] reserved1;
        public Int16 reserved2;
        public Int16 reserved3;
        public Int16 gamma1;
    }
}
