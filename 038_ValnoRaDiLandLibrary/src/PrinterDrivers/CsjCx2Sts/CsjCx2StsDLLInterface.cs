/*
 * Declares P/Invoke bindings into CsjCx2Sts.dll, plus the enums and string constants used as their
 * arguments and results. Apart from PortInitialize and GetPrinterPortNum, every import takes an
 * Int32 port number as its first parameter, so each query or setting goes to one printer chosen by
 * that number. Results come back as Int32 values, as Win32 BOOLs marshalled to bool, as typed
 * enums, in StringBuilder buffers or through ref parameters. The enums used in the signatures are
 * UInt32-backed, so they cross the boundary as 32-bit unsigned values.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.Library.PrinterDrivers.CsjCx2Sts
{
    /// <summary>
    /// The CsjCx2Sts.dll externals
    /// </summary>
    static class CsjCx2StsNativeMethods
    {
        /// <summary>
        /// No EntryPoint is given, so the export is looked up by the method name. The string is
        /// marshalled as a null-terminated UTF-16 pointer, unlike the ANSI strings used by the
        /// other imports here.
        /// </summary>
        [DllImport("CsjCx2Sts.dll")]
        internal static extern Int32 PortInitialize([MarshalAs(UnmanagedType.LPWStr)] string p);

        /// <summary>
        /// The Int32 array is blittable, so it is pinned and passed as a pointer to its first
        /// element. The native side gets no length with that pointer, so size is the only bound it
        /// receives.
        /// </summary>
        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetPrinterPortNum")]
        internal static extern Int32 GetPrinterPortNum(Int32[] portNums, Int32 size);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetResolutionV")]
        internal static extern Int32 GetResolutionV( Int32 lPortNum );

        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetResolutionH")]
        internal static extern Int32 GetResolutionH(Int32 lPortNum);

        /// <summary>
        /// A StringBuilder is passed as a writable ANSI buffer sized by its Capacity, so the caller
        /// must set a large enough capacity before the call. The same holds for GetSerialNo,
        /// GetMediaExtensionCode, GetSensorInfo and GetFirmwVersion.
        /// </summary>
        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetMedia")]
        internal static extern Int32 GetMedia(Int32 lPortNum, StringBuilder p);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetSerialNo")]
        internal static extern Int32 GetSerialNo(Int32 lPortNum, StringBuilder p);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetMediaExtensionCode")]
        internal static extern Int32 GetMediaExtensionCode(Int32 lPortNum, StringBuilder p);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetSensorInfo")]
        internal static extern Int32 GetSensorInfo(Int32 lPortNum, StringBuilder p);

        /// <summary>
        /// The native 32-bit result is taken directly as PrinterStatus. A value with no named
        /// member still comes through as that enum type.
        /// </summary>
        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetStatus")]
        internal static extern PrinterStatus GetStatus(Int32 lPortNum);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetFirmwVersion")]
        internal static extern Int32 GetFirmwVersion(Int32 lPortNum, StringBuilder p);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetFreeBuffer")]
        internal static extern Int32 GetFreeBuffer(Int32 lPortNum);

        /// <summary>
        /// The string has no MarshalAs and the import sets no CharSet, so it is converted to a
        /// null-terminated ANSI string. dataLen is passed separately and is not derived from the
        /// string. The bool result is read from a 4-byte Win32 BOOL, as it is for every
        /// bool-returning import here.
        /// </summary>
        [DllImport("CsjCx2Sts.dll", EntryPoint = "SetColorDataVersion")]
        internal static extern bool SetColorDataVersion(Int32 lPortNum, string data, Int32 dataLen);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "SetColorDataWrite")]
        internal static extern bool SetColorDataWrite(Int32 lPortNum, byte[] data, Int32 dataLen);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "SetColorDataClear")]
        internal static extern bool SetColorDataClear(Int32 lPortNum);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "SetCutterMode")]
        internal static extern bool SetCutterMode(Int32 lPortNum, CutterMode dwMode);

        /// <summary>
        /// Returns void, so this call reports no status. Speed and length are passed as given, with
        /// no range check on the managed side.
        /// </summary>
        [DllImport("CsjCx2Sts.dll", EntryPoint = "SetCutControl")]
        internal static extern void SetCutControl(Int32 lPortNum, CutControlMode dwMode, UInt32 dwSpeed, UInt32 dwLength);

        /// <summary>
        /// All three values are ref parameters, so C# requires the caller to assign them before the
        /// call, and native code writes through the pointers. lpState is a plain UInt32 and must be
        /// cast before it is compared with CutControlStatus members.
        /// </summary>
        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetCutControlStatus")]
        internal static extern void GetCutControlStatus(Int32 lPortNum, ref UInt32 lpState, ref UInt32 lpFeedCount, ref UInt32 lpRemainLength);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "SetFullCutterSetup")]
        internal static extern Int32 SetFullCutterSetup(Int32 lPortNum, Int32 lSize1, Int32 lSize2, Int32 lSize3, Int32 lSize4);

        /// <summary>
        /// Takes the same four sizes as SetFullCutterSetup plus a fifth value, lDustSize.
        /// </summary>
        [DllImport("CsjCx2Sts.dll", EntryPoint = "SetFullCutterSetupEX")]
        internal static extern Int32 SetFullCutterSetupEX(Int32 lPortNum, Int32 lCutSize1, Int32 lCutSize2, Int32 lCutSize3, Int32 lCutSize4, Int32 lDustSize);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "SetOvercoatFinish")]
        internal static extern bool SetOvercoatFinish(Int32 lPortNum, OvercoatFinish ovcoat);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetInitialMediaCount")]
        internal static extern Int32 GetInitialMediaCount(Int32 lPortNum);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "SetClearCounterA")]
        internal static extern bool SetClearCounterA(Int32 lPortNum);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "SetClearCounterB")]
        internal static extern bool SetClearCounterB(Int32 lPortNum);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "SetClearCounterM")]
        internal static extern bool SetClearCounterM(Int32 lPortNum);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetCounterA")]
        internal static extern Int32 GetCounterA(Int32 lPortNum);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetCounterB")]
        internal static extern Int32 GetCounterB(Int32 lPortNum);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetCounterL")]
        internal static extern Int32 GetCounterL(Int32 lPortNum);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetCounterM")]
        internal static extern Int32 GetCounterM(Int32 lPortNum);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetCounterMatte")]
        internal static extern Int32 GetCounterMatte(Int32 lPortNum);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetCounterP")]
        internal static extern Int32 GetCounterP(Int32 lPortNum);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "SetCounterP")]
        internal static extern bool SetCounterP(Int32 lPortNum, Int32 lCounter);

        /// <summary>
        /// get no of medias left on machine before paper out
        /// </summary>
        /// <param name="lPortNum"></param>
        /// <returns></returns>
        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetPQTY")]
        internal static extern Int32 GetPQTY(Int32 lPortNum);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetMediaCounterH")]
        internal static extern Int32 GetMediaCounterH(Int32 lPortNum);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetMediaCounter")]
        internal static extern Int32 GetMediaCounter(Int32 lPortNum);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "GetPanoramaPrintable")]
        internal static extern PanoramaPrintableResult GetPanoramaPrintable(Int32 lPortNum);

        /// <summary>
        /// The mode is a UInt32-backed enum, while dwOverlap is a signed Int32 despite its dw
        /// prefix.
        /// </summary>
        [DllImport("CsjCx2Sts.dll", EntryPoint = "SetContPanorama")]
        internal static extern bool SetContPanorama(Int32 lPortNum, ContPanoramaMode dwContinuous, Int32 dwOverlap);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "SetPaperFeed")]
        internal static extern void SetPaperFeed(Int32 lPortNum, UInt32 dwFrontFeed, UInt32 dwRearFeed, UInt32 dwFlag);

        [DllImport("CsjCx2Sts.dll", EntryPoint = "SetFirmwUpdateMode")]
        internal static extern Int32 SetFirmwUpdateMode(Int32 lPortNum);

        /// <summary>
        /// As in SetColorDataVersion, the data string is marshalled as ANSI and its length is
        /// passed separately in dataLen.
        /// </summary>
        [DllImport("CsjCx2Sts.dll", EntryPoint = "SetFirmwDataWrite")]
        internal static extern Int32 SetFirmwDataWrite(Int32 lPortNum, string data, Int32 dataLen);
    }

    /// <summary>
    /// This is a enum definition for all available cutter modes the printer may offer
    /// </summary>
    enum CutterMode : UInt32
    {
        /// <summary>
        /// CUTTER_MODE_NONSCRAP is written in hex but equals 1. The values are not contiguous (0,
        /// 1, 120, 1000), so a cast from an arbitrary integer can give a mode with no name.
        /// </summary>
        CUTTER_MODE_STANDARD = 0,
        CUTTER_MODE_NONSCRAP = 0x0001,
        CUTTER_MODE_2INCHCUT = 120,
        CUTTER_MODE_PANORAMA = 1000
    }

    /// <summary>
    /// Media extension codes have a string representation
    /// </summary>
    static class MediaExtensionCodeConsts
    {
        /// <summary>
        /// Each code is a ten-digit string. The three codes differ only in their last two digits
        /// (00, 01, 99) and match the members of MediaExtensionCode by name.
        /// </summary>
        internal const string EXT_CODE_STANDARD = "0000000000";
        internal const string EXT_CODE_STICKER = "0000000001";
        internal const string EXT_CODE_UNKNOWN = "0000000099";
    }

    /// <summary>
    /// Has no explicit values, so Standard, Sticker and Unknown are 0, 1 and 2. It is int-backed,
    /// unlike the UInt32-backed enums used in the imports.
    /// </summary>
    enum MediaExtensionCode
    {
        Standard,
        Sticker,
        Unknown
    }

    /// <summary>
    /// This is an enum definition for the following functions:
    /// SetCutControl
    /// GetCutControlStatus
    /// </summary>
    enum CutControlMode : UInt32
    {
        CUT_MODE_STANDARD = 0,
        CUT_MODE_STICKER = 1,
        CUT_MODE_INSTRUCTION = 2,
        CUT_MODE_PAPER_FEED = 10,
        CUT_MODE_FEED_FORWARD = 100,
        CUT_MODE_FEED_BACKWARD = 200,
        CUT_MODE_START_CUTTING = 1000
    }

    /// <summary>
    /// No import signature here uses this type; GetCutControlStatus returns its state as a raw
    /// UInt32.
    /// </summary>
    enum CutControlStatus : UInt32
    {
        CUT_STS_IDLE = 0,
        CUT_STS_PRINTING = 1,
        CUT_STS_WAIT_PAPER_FEED = 10,
        CUT_STS_WAIT_COMMAND = 20,
        CUT_STS_FEED_FORWARD = 120,
        CUT_STS_FEED_BACKWARD = 220,
        CUT_STS_WAIT_START_CUTTING = 1000,
        CUT_STS_ERROR = 9000
    }

    enum PanoramaPrintableResult : UInt32
    {
        /// <summary>
        /// STATUS_PRINTABLE is zero, and every other member except STATUS_COMM_ERROR occupies one
        /// distinct bit (0x1, 0x20, 0x100, 0x10000). STATUS_COMM_ERROR has all 32 bits set, so a
        /// bit test such as (r &amp; 0x20) != 0 is also true for it.
        /// </summary>
        STATUS_PRINTABLE = 0,
        STATUS_HIGHTEMP_HEAD = 1,
        STATUS_LOWTEMP_MEDIA = 0x20,
        STATUS_HIGHHUMIDITY = 0x100,
        STATUS_OTHER_STATE = 0x10000,
        STATUS_COMM_ERROR = 0xFFFFFFFF,
    }

    /// <summary>
    /// Define the output format of the printer
    /// </summary>
    enum OvercoatFinish : UInt32
    {
        /// <summary>
        /// Values jump from 3 to 21, 22, 101, 121 and 122, so the members cannot be walked by
        /// incrementing an integer, and most integers in between have no name.
        /// </summary>
        OVERCOAT_FINISH_GLOSSY = 0,
        OVERCOAT_FINISH_MATTE1 = 1,
        OVERCOAT_FINISH_MATTE2 = 2,
        OVERCOAT_FINISH_MATTE3 = 3,
        OVERCOAT_FINISH_FINEMATTE = 21,
        OVERCOAT_FINISH_LUSTER = 22,
        OVERCOAT_FINISH_PMATTE11 = 101,
        OVERCOAT_FINISH_PMATTE12 = 121,
        OVERCOAT_FINISH_PMATTE13 = 122
    }
}
