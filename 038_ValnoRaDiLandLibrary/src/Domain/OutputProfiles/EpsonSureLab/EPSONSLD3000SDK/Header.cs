/*
 * Declares the managed side of an unmanaged printer API: its size constants, its codes and the
 * records it exchanges, laid out so the .NET marshaller can copy them to and from native memory.
 * Define supplies the lengths that MarshalAs uses to fix string and array sizes inside the Struct
 * records. Enum lists the codes. EMLDataAccessTag links each data-access tag, through
 * PresetAttribute, to the Struct type and element count that reading the tag yields. Field order,
 * field types and every size constant set byte offsets, so any edit must match the native
 * declaration exactly.
 */
using System;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
    /// <summary>
    /// There is no access modifier, so the class is internal to this assembly; it holds nothing but
    /// the three nested grouping classes.
    /// </summary>
    class Header
    {

        /// <summary>
        /// Every member except MM_UNIT must stay const. MarshalAs SizeConst and PresetAttribute
        /// arguments accept only compile-time constants, and the compiler copies each value into
        /// every place that uses it.
        /// </summary>
        public class Define
        {
            /// <summary>
            /// ByValTStr SizeConst counts character slots including the terminating null, so
            /// EMLStr15 allows 15 characters in 16 slots and EMLStr63 allows 63 in 64. Under
            /// CharSet.Unicode each slot is two bytes, so these fields take 32 and 128 bytes.
            /// </summary>
            public const int EMLStr15 = 16;
            public const int EMLStr63 = 64;
            public const int EML_MACADDER_LEN = 6;
            public const int
            EML_PANEL_LED_MAX = 4;
            public static readonly decimal MM_UNIT = 0.1M;
            public const int EVENT_MESSAGE_PARAM_MAX = 4;
            public const int FATAL_ERROR_BYTE_NUM = 4;
            /// <summary>
            /// SEMLPrinterOperationInfo holds six ink records in stInk and four more in
            /// stInkReserve: ten SEMLInkInfo records of 12 bytes each, 120 bytes in all.
            /// </summary>
            public const int INK_CARTRIDGE_MAX = 6;
            public const int INK_CARTRIDGE_RESERVE = 4;
            public const int MAGAZINE_INFO_MAX = 32;
            /// <summary>
            /// This is the array length in SEMLControlPCInfo.nPrinterID, SEMLLEDMediaProperty and
            /// SEMLPrinterInitialSettingInfo.
            /// </summary>
            public const int PRINTER_CONNECT_MAX = 8;
            /// <summary>
            /// This fixes both the SEMLStatusInfo.stEvent length and the count that PresetAttribute
            /// records for EMLTag_PrinterStatus_Event.
            /// </summary>
            public const int PRINTER_EVENT_MAX = 32;
            public const int PRINTER_PAPERSOURCE_MAX = 2;
        }

        /// <summary>
        /// Inside Header the name Enum resolves to this nested class, not System.Enum, so code
        /// placed here that needs the system type must qualify it.
        /// </summary>
        public class Enum
        {
            /// <summary>
            /// Only the first member has an explicit value, so the members run from 0 to 10 in
            /// declaration order. Inserting or reordering a member shifts every later value.
            /// </summary>
            public enum EMLCCompleteEventType
            {
                EMLCCompleteEventType_Send = 0,
                EMLCCompleteEventType_PrintedPage,
                EMLCCompleteEventType_PrintedProduct,
                EMLCCompleteEventType_PrintedTask,
                EMLCCompleteEventType_CanceledPage,
                EMLCCompleteEventType_CanceledProduct,
                EMLCCompleteEventType_CanceledTask,
                EMLCCompleteEventType_AbnormalTerminatedPage,
                EMLCCompleteEventType_AbnormalTerminatedProduct,
                EMLCCompleteEventType_AbnormalTerminatedTask,
                EMLCCompleteEventType_CanceledSorter
            }
            /// <summary>
            /// Every tagged member carries a PresetAttribute giving the managed type and element
            /// count that reading it produces; PresetAttribute.GetType and GetNum read these back.
            /// For example, EMLTag_PrinterStatus_Event yields SEMLEventInfo and 32, and
            /// EMLTag_Magazine_Count yields UInt32 with the default count of 1.
            /// </summary>
            public enum EMLDataAccessTag
            {
                /// <summary>
                /// The ALL tag returns a whole SEMLStatusInfo. Tags 1001 to 1013 follow that
                /// struct's fields in declaration order, with matching types and counts; its last
                /// field, ePrinterInnerStatus, has no tag of its own.
                /// </summary>
                [PresetAttribute(typeof(Struct.SEMLStatusInfo))]
                EMLTag_PrinterStatus_ALL = 1000,
                [PresetAttribute(typeof(UInt32))]
                EMLTag_PrinterStatus_StructureVersion = 1001,
                [PresetAttribute(typeof(Int64))]
                EMLTag_PrinterStatus_TimeStamp = 1002,
                [PresetAttribute(typeof(UInt32))]
                EMLTag_PrinterStatus_PrinterState = 1003,
                [PresetAttribute(typeof(UInt32))]
                EMLTag_PrinterStatus_ClientIP = 1004,
                [PresetAttribute(typeof(UInt32))]
                EMLTag_PrinterStatus_EventCount = 1005,
                [PresetAttribute(typeof(Struct.SEMLEventInfo), Define.PRINTER_EVENT_MAX)]
                EMLTag_PrinterStatus_Event = 1006,
                [PresetAttribute(typeof(Struct.SEMLPrintProgressInfo))]
                EMLTag_PrinterStatus_PrintProgress = 1007,
                [PresetAttribute(typeof(Struct.SEMLControlPCInfo))]
                EMLTag_PrinterStatus_ControlPC = 1008,
                [PresetAttribute(typeof(Struct.SEMLPrinterInfo))]
                EMLTag_PrinterStatus_PrinterInfo = 1009,
                [PresetAttribute(typeof(Struct.SEMLPrinterOptionInfo))]
                EMLTag_PrinterStatus_PrinterOption = 1010,
                [PresetAttribute(typeof(Struct.SEMLPaperSourceInfo), Define.PRINTER_PAPERSOURCE_MAX)]
                EMLTag_PrinterStatus_PaperSource = 1011,
                [PresetAttribute(typeof(Struct.SEMLPrinterSettingInfo))]
                EMLTag_PrinterStatus_PrinterSetting = 1012,
                [PresetAttribute(typeof(Struct.SEMLPrinterOperationInfo))]
                EMLTag_PrinterStatus_PrinterOperation = 1013,
                /// <summary>
                /// Numbering jumps to 1100 here for two structures that are not fields of
                /// SEMLStatusInfo, and jumps to 2000 for the magazine tags.
                /// </summary>
                [PresetAttribute(typeof(Struct.SEMLPrinterInitialSettingInfo))]
                EMLTag_PrinterStatus_PrinterInitialSetting = 1100,
                [PresetAttribute(typeof(Struct.SEMLLEDMediaProperty))]
                EMLTag_PrinterStatus_LEDMediaProperty = 1101,
                [PresetAttribute(typeof(UInt32))]
                EMLTag_Magazine_Count = 2000,
                [PresetAttribute(typeof(Struct.SEMLMagazineInfo), Define.MAGAZINE_INFO_MAX)]
                EMLTag_Magazine_MagazineInfo = 2001,
                /// <summary>
                /// This member has no PresetAttribute, so PresetAttribute returns null from
                /// GetType, 0 from GetNum and an empty string from GetText for it.
                /// </summary>
                EMLTag_Unknown = 0
            };
            public enum EMLFittingType
            {
                EMLFitting_None = 0,
                EMLFitting_Within,
                EMLFitting_Outside
            };
            public enum EMLFrontRollType
            {
                EMLFrontRoll_Unknown = -1,
                EMLFrontRoll_NonActive = 0,
                EMLFrontRoll_Active
            }
            public enum EMLImageDataType : int
            {
                EMLImageDataType_File = 0,
                EMLImageDataType_SharedMemory,
                EMLImageDataType_AllocMemory
            }
            public enum EMLMagazineID
            {
                EMLMagazine_Unknown = -1,
                EMLMagazine_Auto = 0
            }
            [Flags]
            public enum EMLMediaSupport : long
            {
                EMLMediaSupport_NormalQuality = (1 << 0),
                EMLMediaSupport_HighQuality = (1 << 1),
                EMLMediaSupport_NEXT_QUALITY = (1 << 2),
                /// <summary>
                /// The enum is backed by long because this flag is bit 32, 4294967296, which an int
                /// cannot hold. The 1L literal keeps the shift 64-bit; an int shift masks its count
                /// to five bits, so 1 &lt;&lt; 32 would give 1 and collide with NormalQuality.
                /// </summary>
                EMLMediaSupport_BackPrint = (1L << 32),
            };
            public enum EMLPaperKind
            {
                EMLPaperKind_Unknown = -2
            };
            public enum EMLPaperSourceNo
            {
                EMLPaperSource_UpperRoll = 0,
                EMLPaperSource_LowerRoll,
                /// <summary>
                /// 127 is the largest value an sbyte can hold, and sbyte is the type of
                /// ePaperSourceNo in SEMLPaperSourceInfo and SEMLMagazineInfo.
                /// </summary>
                EMLPaperSource_Auto = 127
            };
            [Flags]
            public enum EMLPaperType
            {
                EMLPaperType_FFInkjet = 0
            };
            /// <summary>
            /// The enum is backed by uint because EventOccurs is bit 31, 1u &lt;&lt; 31 =
            /// 2147483648, which is beyond int's range. It matches the width of
            /// SEMLStatusInfo.ePrinterStatus, so that field can be cast and tested bit by bit.
            /// OffLine is zero and therefore means that no bit is set. Bit 3 and bits 9 to 29 have
            /// no member.
            /// </summary>
            [Flags]
            public enum EMLPrinterState : uint
            {
                EMLPrinterState_OffLine = 0x00,
                EMLPrinterState_WaitingStartWork = (1 << 0),
                EMLPrinterState_StartingWork = (1 << 1),
                EMLPrinterState_ClosingWork = (1 << 2),
                EMLPrinterState_Printable = (1 << 4),
                EMLPrinterState_ReceivingData = (1 << 5),
                EMLPrinterState_Printing = (1 << 6),
                EMLPrinterState_ForcePrinting = (1 << 7),
                EMLPrinterState_Pausing = (1 << 8),
                EMLPrinterState_Maintaining = (1 << 30),
                EMLPrinterState_EventOccurs = (1u << 31)
             };
            public enum EMLQualityType
            {
                EMLQuality_ServerSetting = 0,
                EMLQuality_Normal,
                EMLQuality_HighQuality
            };
            public enum EMLRotateType
            {
                /// <summary>
                /// Auto is -1, so EMLRotate_0degree takes the implicit value 0. EMLRotate_90degrees
                /// is set to 90, so each value equals its angle in degrees.
                /// </summary>
                EMLRotate_Auto = -1,
                EMLRotate_0degree,
                EMLRotate_90degrees = 90
            };
            public enum EML_ERROR
            {
                EMLERROR_NO_ERROR = 0,
                EMLERROR_CPS_REQUEST_INCOMPLETE = -2003
            }

        }

        /// <summary>
        /// With LayoutKind.Sequential the marshaller places fields in declaration order and pads
        /// each to its natural alignment, so reordering or retyping a field moves every later
        /// offset. Here CharSet.Unicode affects only the ByValTStr string fields.
        /// </summary>
        public class Struct
        {
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLControlPCInfo
            {
                public UInt32 nIP;
                /// <summary>
                /// SEMLMacAddr is six bytes with byte alignment, so it occupies offsets 4 to 9,
                /// directly after nIP.
                /// </summary>
                public SEMLMacAddr nMACAddress;
                /// <summary>
                /// This field is a byte rather than a bool because a bool field marshals by default
                /// as a 4-byte BOOL, which would shift every later offset. The same applies to the
                /// other b-prefixed byte fields.
                /// </summary>
                public byte bHasControlPC;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Define.EMLStr63)]
                public string strUsbPortName;
                /// <summary>
                /// When native data is marshalled in, this array is created with exactly 8
                /// elements; managed data passed out must have the same number.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = Define.PRINTER_CONNECT_MAX)]
                public UInt32[] nPrinterID;
            }
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLEventInfo
            {
                public Int32 eID;
                public UInt32 eType;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = Define.FATAL_ERROR_BYTE_NUM)]
                public byte[] nFatalErrorCode;
                /// <summary>
                /// With default packing this Int64 is 8-aligned, so four padding bytes (offsets 12
                /// to 15) follow nFatalErrorCode and stHappenDate starts at 16. The struct totals
                /// 48 bytes, and SEMLStatusInfo embeds 32 of them.
                /// </summary>
                public Int64 stHappenDate;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = Define.EVENT_MESSAGE_PARAM_MAX)]
                public Int32[] nMessageParam;
                public UInt32 nClientIP;


            }
            /// <summary>
            /// SEMLInkInfo has two 4-byte fields and then three sbytes, 11 bytes of data padded to
            /// 12 for 4-byte alignment. InkStatus in SL-D3000.cs repeats these field types.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLInkInfo
            {
                public Int32 nID;
                public UInt32 eInkStatus;
                public sbyte eColor;
                public sbyte nRemain;
                public sbyte eInkCartridgeType;
            };
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLLEDMediaProperty
            {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = Define.PRINTER_CONNECT_MAX)]
                public SEMLMediaProperty[] stMediaProperty;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public byte[] reserve;
            }
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLMacAddr
            {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = Define.EML_MACADDER_LEN)]
                public byte[] btAddr;
            }
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLMagazineInfo
            {
                /// <summary>
                /// A UInt32, a short and two sbytes fill exactly 8 bytes, so nPaperType starts at
                /// offset 8 with no padding; the struct totals 48 bytes.
                /// </summary>
                public UInt32 nStructureVersion; // 2010.08.04 v1.01
                public short eID;
                public sbyte ePaperSourceNo;
                public sbyte ePaperKind;
                public Int32 nPaperType;
                public Int32 nPaperWidth; // [micron]
                public Int32 nPaperRemain; // [micron]
                public Int32 nUsedPaperLength; // [micron]
                public Int32 nPaperEndCount; // [micron]
                public Int32 nInitialPaperRemain; // [micron]
                /// <summary>
                /// Although declared in one statement, these four fields are laid out in the order
                /// written: min width, max width, min length, max length.
                /// </summary>
                public Int32
                            nPaperMinWidth,
                            nPaperMaxWidth,
                            nPaperMinLength,
                            nPaperMaxLength; // 2011.03.29 v1.09
            }
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLMediaProperty
            {
                public UInt32 nStructureVersion;
                public sbyte ePaperKind;
                /// <summary>
                /// Three padding bytes after the one-byte ePaperKind put this field at offset 8.
                /// </summary>
                public Int32 eLocalizeInfo;
                /// <summary>
                /// Four further padding bytes put this 8-aligned field at offset 16, and the 32
                /// reserved bytes bring the struct to 56. It has the same 64-bit width as
                /// EMLMediaSupport.
                /// </summary>
                public Int64 eSupprotInfo;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
                public byte[] reserve;

            }
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLPaperSourceInfo
            {
                public sbyte ePaperSourceNo;
                public sbyte eUnitStatus;
                /// <summary>
                /// The two sbytes are followed by two padding bytes, so this 4-byte-aligned member
                /// starts at offset 4, giving 52 bytes per paper source.
                /// </summary>
                public SEMLMagazineInfo stSetMagazine;
            }
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLPrintProgressInfo
            {
                /// <summary>
                /// Each 64-slot Unicode string takes 128 bytes, so the two strings fill the first
                /// 256 bytes and nReceivedImageCount starts at 256.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Define.EMLStr63)]
                public string strProductID;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Define.EMLStr63)]
                public string strPrintedImageName;
                public Int32 nReceivedImageCount;
                public Int32 nSentImageCount;
                public Int32 nPrintedPage;
                public byte bCanceled;
                public byte bAbend;
                /// <summary>
                /// Two padding bytes after bCanceled and bAbend put this member at offset 272.
                /// </summary>
                public SEMLRational stPrintCount;
                public SEMLPaperSourceInfo stPaperSourceInfo;

            }
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLPrinterInfo
            {
                public UInt32 nPrinterID;
                /// <summary>
                /// Sixteen character slots take 32 bytes, so strName starts at offset 36.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Define.EMLStr15)]
                public string strPrinterSerial;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Define.EMLStr63)]
                public string strName;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Define.EMLStr63)]
                public string strModelName;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Define.EMLStr63)]
                public string strDriverName;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Define.EMLStr63)]
                public string strUsbPortName;
                public SEMLRect stOffsetRect; // Unit: micron
                public Int32 nPaperMinWidth;
                public Int32 nPaperMaxWidth;
                public Int32 nPaperMinLength;
                public Int32 nPaperMaxLength;
                public UInt32 nIP;
                /// <summary>
                /// The offsets before this field add up to 584, which is already 8-aligned, so no
                /// padding precedes it; with byReserve the struct ends at 608 bytes.
                /// </summary>
                public Int64 stInstalledDate;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
                public byte[] byReserve;
            }
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLPrinterInitialSettingInfo
            {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = Define.PRINTER_CONNECT_MAX)]
                public Int32[] eLedPaperKind;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
                public byte[] reserve;
            };
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLPrinterOperationInfo
            {
                public UInt32 nStructureVersion; // 2010.08.04
                /// <summary>
                /// Six 12-byte ink records (72 bytes) followed by four more (48 bytes) occupy
                /// offsets 4 to 123.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = Define.INK_CARTRIDGE_MAX)]
                public SEMLInkInfo[] stInk;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = Define.INK_CARTRIDGE_RESERVE)]
                public SEMLInkInfo[] stInkReserve;
                public UInt32 nCleaningAccumCount;
                public UInt32 nPrintAccumCount;
                public UInt32 nUpperRollUsedPaperLength;
                public UInt32 nLowerRollUsedPaperLength;
                public UInt32 eMaintenanceTankStatus;
                /// <summary>
                /// The three sbytes and 17 reserved bytes add 20 bytes after
                /// eMaintenanceTankStatus, ending the struct at 164, a multiple of 4, so no tail
                /// padding is needed.
                /// </summary>
                public sbyte nTrashBox;
                public sbyte nWasteInkTank;
                public sbyte eHeaterStatus;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
                public byte[] byReserve;
            }
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLPrinterOptionInfo
            {
                public byte eSorterType;
                public byte bUseSorter;
                public byte bHasBackPrintUnit;
                public byte bUseBackPrintUnit; // 2011.12.22 v1.15
                public byte bHasMoistureControlUnit; // 2011.12.22 v1.15
                public sbyte eFrontRollType; // 2012.06.08 v1.17
                /// <summary>
                /// Six one-byte fields take offsets 0 to 5, and two padding bytes put this Int32 at
                /// 8.
                /// </summary>
                public Int32 nBorderWidth; // 2012.06.08 v1.17
                public Int32 nBorderHeight; // 2012.06.08 v1.17
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
                public byte[] byReserve;
            }
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLPrinterSettingInfo
            {
                /// <summary>
                /// Four sbytes and two shorts pack into 8 bytes with no padding.
                /// </summary>
                public sbyte eQuality;//High PicturePrint HighSpeed
                public sbyte eAIDMode; // AID:Anti UV Damage at High Temperature
                public sbyte eBuzzerMode;
                public sbyte eDoorOpenMode; // Do/Do not print
                public short nEcoSetting;
                public short nSettingMode; // 2012.05.11 v1.16 0=Normal
            }
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLRational
            {
                public Int32 nNumerator;
                public Int32 nDenominator;
            }
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLRect
            {
                public Int32 nLeft;
                public Int32 nTop;
                public Int32 nRight;
                public Int32 nBottom;
            }
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLSize
            {
                public Int32 nWidth;
                public Int32 nHeight;
            }
            /// <summary>
            /// This is the whole-status record for EMLTag_PrinterStatus_ALL. It embeds most of the
            /// structs above, so a size mismatch in any of them misplaces every field after it.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SEMLStatusInfo
            {
                public UInt32 nStructureVersion;
                /// <summary>
                /// Four padding bytes after nStructureVersion put this Int64 at offset 8.
                /// </summary>
                public Int64 stTimeStamp;
                public UInt32 ePrinterStatus;
                public UInt32 nClientIP;
                public UInt32 nEventCount;
                /// <summary>
                /// Marshalling always fills 32 elements here, whatever value nEventCount holds.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = Define.PRINTER_EVENT_MAX)]
                public SEMLEventInfo[] stEvent;
                public SEMLPrintProgressInfo stPrintProgress;
                public SEMLControlPCInfo stControlPC;
                public SEMLPrinterInfo stPrinter;
                public SEMLPrinterOptionInfo stPrinterOption;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = Define.PRINTER_PAPERSOURCE_MAX)]
                public SEMLPaperSourceInfo[] stPaperSource;
                public SEMLPrinterSettingInfo stPrinterSetting;
                public SEMLPrinterOperationInfo stPrinterOperation;
                public UInt32 ePrinterInnerStatus;

            }
        }
    }
}
