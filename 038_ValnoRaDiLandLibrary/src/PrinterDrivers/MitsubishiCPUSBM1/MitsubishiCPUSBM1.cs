/*
 * Declares the enums and value types used to exchange data with a native print SDK for one printer
 * family. Result holds the numeric codes the SDK reports, the structs mirror native memory blocks,
 * and SdkModels and FamilyPrinterModel identify printers. None of the structs has a StructLayout
 * attribute, so C#'s default sequential layout applies. That means field order, including the
 * private reserved fields, fixes every native offset.
 */
namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBM1
{
    using System.Security;

    /// <summary>
    /// Members are listed out of numeric order. The codes fall into bands: 100-104, 201-206
    /// (0xc9-0xce), 1000-1017 (0x3e8-0x3f9), 1103-1113 (0x44f-0x459) and 1300-1331 (0x514-0x533).
    /// Error_NoError is 0, so a default Result value reads as success.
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
    /// With sequential packing, ver sits at 0, reserved1 at 4, and printPixel's two shorts at 8 and
    /// 10, with the shorts following from 12. The reserved fields must stay in place, because
    /// dropping any of them shifts every later field.
    /// </summary>
    public struct CPMPrinterParams
    {
        public int ver;
        private int reserved1;
        public POINTS printPixel;
        public short printCount;
        public short marginCut;
        public short printOut;
        public short InkSkip;
        public short fixSW;
        public short cutType;
        public short cutlist1;
        public short cutlist2;
        public short cutlist3;
        public short margincut1;
        public short margincut2;
        public short margincut3;
        public short rewind;
        private short reserved2;
        private short reserved3;
        private short reserved4;
        private short reserved5;
        private short reserved6;
        private short reserved7;
        private short reserved8;
        private short reserved9;
    }

    /// <summary>
    /// Implicit values run 0 to 5, so Unknown is 5 here. In the family enum that lacks CPM1,
    /// Unknown is 4, which is CPM1's value here, so casting ints between the two enums mislabels
    /// models.
    /// </summary>
    public enum FamilyPrinterModel
    {
        D90,
        D80,
        K60,
        D70,
        CPM1,
        Unknown
    }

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
    /// Values mix decimal and hex literals: 19 and 0x19 (25) are separate entries, and 50 comes
    /// after 0x2e (46). FirstPrinterID shares value 1 with the next member, so converting 1 back to
    /// a name may give either.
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
        CPM1 = 0x2e,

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

        /// <summary>
        /// Each group of four takes consecutive values from a base: 0x834-0x837 is 2100-2103, 0x848
        /// is 2120, 0x852 is 2130 and 0x85c is 2140.
        /// </summary>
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
