/*
 * Holds the constants and marshaling structs that the wrapper and the native import declarations
 * for the printer controller library share. The uint error codes have the same type as the value
 * every native call returns. The option values fill fields of PRNCTRLINFO before it is passed by
 * reference to InitializePrinter or PrintData. The structs carry no layout attribute, so as C#
 * structs they marshal sequentially in declaration order; reordering, adding or retyping a field
 * changes the native layout. CheckStatus fills PRINTERSTATUS, LutGet and LutSend exchange LUTDATA,
 * and ColorAdjust and ColorSense take COLORADJUST.
 */
namespace ValnoRa.DiLand.OutputProfiles.SonyUpDr150
{
	/*
	 *  Sony UP-DR150のコントローラライブラリ向けインターフェース class
	 */ 
	public sealed class SonyUpDr150
	{
		/// <summary>
		/// Status codes fall into bands by hundreds (100s, 200s, 500s, 600s, 700s, 800), and some
		/// numbers inside a band are skipped, such as 201 and 210, so keep each value exactly as
		/// declared rather than renumbering.
		/// </summary>
		public const uint ERROR_SUCCESS = 0;
		public const uint ERROR_OPENPORT = 100;
		public const uint ERROR_WRITEPORT = 101;
		public const uint ERROR_READPORT = 102;
		public const uint ERROR_CREATEEVENT = 103;
		public const uint ERROR_EVENTSIGNAL = 104;
		public const uint ERROR_INVALIDOS = 105;
		public const uint ERROR_NOTHINGCONNECT = 200;
		public const uint ERROR_STATUS = 202;
		public const uint ERROR_INITIALIZE = 203;
		public const uint ERROR_MODESELECT = 204;
		public const uint ERROR_CREATETHREAD = 205;
		public const uint ERROR_PARAMETER = 206;
		public const uint ERROR_CREATEFILE = 207;
		public const uint ERROR_NONSUPPORT = 208;
		public const uint ERROR_STOPPRINT = 209;
		public const uint ERROR_NOIMAGEDATA = 211;
		public const uint ERROR_NOPRINTING = 212;
		public const uint ERROR_STOPTRANSFERDATA = 213;
		public const uint ERROR_DATATRANSEND = 500;
		public const uint ERROR_YELLOWPRINTEND = 501;
		public const uint ERROR_MAGENTAPRINTEND = 502;
		public const uint ERROR_CYANPRINTEND = 503;
		public const uint ERROR_LAMIPRINTEND = 504;
		public const uint ERROR_WAITHEADSTANBY = 506;
		public const uint ERROR_HEADSTATUSGOOD = 507;
		/// <summary>
		/// The names in the 600 band line up with the flags in STATUS1 and STATUS2, for example
		/// ERROR_MOTORTROUBLE with fMotorTrouble and ERROR_PAPEREJECT with fPaperEjectError.
		/// </summary>
		public const uint ERROR_MOTORTROUBLE = 600;
		public const uint ERROR_PAPERTRAYOUT = 601;
		public const uint ERROR_DOOROPEN = 602;
		public const uint ERROR_PAPERCOVEROUT = 603;
		public const uint ERROR_CASETTEOUT = 604;
		public const uint ERROR_PAPEREND = 605;
		public const uint ERROR_RIBBONEND = 607;
		public const uint ERROR_JAMMING = 608;
		public const uint ERROR_MEDIAMISMATCH = 609;
		public const uint ERROR_STOPBYKEY = 610;
		public const uint ERROR_HEADSTATUS = 611;
		public const uint ERROR_RIBBONERROR = 612;
		public const uint ERROR_FEEDING = 613;
		public const uint ERROR_PLATENCOVEROPEN = 614;
		public const uint ERROR_PAPERLOAD = 615;
		public const uint ERROR_PAPEREJECT = 616;
		public const uint ERROR_PRINTING = 700;
		public const uint ERROR_OFFLINE = 702;
		public const uint ERROR_POWEROFF = 703;
		public const uint ERROR_NOTCONNECT = 704;
		public const uint ERROR_PAPERORRIBBONEND = 705;
		public const uint ERROR_DATANOTTRANSFER = 706;
		public const uint ERROR_INVALIDCOMMAND = 707;
		public const uint ERROR_INVALIDWINDOWSIZE = 708;
		public const uint ERROR_INVALIDCMDCONDITION = 709;
		/// <summary>
		/// ERROR_COMMANDSUCCESS (800) is a different value from ERROR_SUCCESS (0), so a check
		/// written as result == ERROR_SUCCESS does not accept 800.
		/// </summary>
		public const uint ERROR_COMMANDSUCCESS = 800;
		/// <summary>
		/// 0xFFFF is 65535, which lies outside every band above.
		/// </summary>
		public const uint ERROR_UNKNOWN = 0xFFFF;
		/// <summary>
		/// Values 0 to 6 for PRNCTRLINFO.wDataType; because they are in-range constants, they
		/// convert implicitly to that ushort field without a cast.
		/// </summary>
		public const int PRINTDATA_BW = 0;
		public const int PRINTDATA_PALETTE = 1;
		public const int PRINTDATA_RGBINTERLEAVED = 2;
		public const int PRINTDATA_RGBPLANE = 3;
		public const int PRINTDATA_CMYINTERLEAVED = 4;
		public const int PRINTDATA_CMYPLANE = 5;
		public const int PRINTDATA_CMYPLANE_SEPARATE = 6;
		public const int LAMINATE_OFF = 0;
		public const int LAMINATE_ON = 1;
		public const int PRINTSPEED_1X = 0;
		public const int PRINTSPEED_2X = 1;
		public const int ROLLPATTERN_NONE = 0;
		public const int ROLLPATTERN_1 = 1;
		public const int ROLLPATTERN_2 = 2;
		public const int ROLLPATTERN_3 = 3;
		public const int ROLLPATTERN_4 = 4;
		public const int ROLLPATTERN_5 = 5;
		public const int ROLLPATTERN_6 = 6;
		public const int ROLLPATTERN_7 = 7;
		/// <summary>
		/// These codes are 0, 2 and 3, and at 0 they overlap LAMINATE_OFF, so a stored value alone
		/// does not show which set it came from.
		/// </summary>
		public const int LAMINATE_GLOSSY = 0;
		public const int LAMINATE_TEXTURE = 2;
		public const int LAMINATE_MATTE = 3;
		/// <summary>
		/// The split value does not follow the piece count: SPLIT_16 is 1, SPLIT_4 is 2 and SPLIT_6
		/// is 4, so never compute it from the count; it is stored in the byte field
		/// PRNCTRLINFO.bSplit.
		/// </summary>
		public const int SPLIT_NONE = 0;
		public const int SPLIT_4 = 2;
		public const int SPLIT_6 = 4;
		public const int SPLIT_16 = 1;
		public const int LUTTYPE_GAMMA = 1;
		public const int LUTTYPE_PAPER = 2;
		public const int PAPERSIZE_35 = 5;
		public const int PAPERSIZE_46 = 6;
		public const int PAPERSIZE_57 = 7;
		public const int PAPERSIZE_68 = 8;
		public const int PAPERTYPE_PAPER = 0;
		public const int PAPERTYPE_OHP = 1;
		public const int PAPERTYPE_POSTCARD = 4;
		public const int PAPERTYPE_STICKER = 5;
		public const int PAPERTYPE_TRANSFER = 6;
		/// <summary>
		/// The PRINTING_ values (0 to 5) and the _IN_MEM values (0 to 3) overlap, so a number such
		/// as 2 is PRINTING_YELLOW in one set and MAGENTADATA_IN_MEM in the other.
		/// </summary>
		public const int PRINTING_NONE = 0;
		public const int PRINTING_LAMI = 1;
		public const int PRINTING_YELLOW = 2;
		public const int PRINTING_MAGENTA = 3;
		public const int PRINTING_CYAN = 4;
		public const int PRINTING_BW = 5;
		public const int ALLDATA_IN_MEM = 0;
		public const int YELLOWDATA_IN_MEM = 1;
		public const int MAGENTADATA_IN_MEM = 2;
		public const int CYANDATA_IN_MEM = 3;
		/// <summary>
		/// Cut modes are ushort to match the wCutMode fields in PRNCTRLINFO and PRINTERSTATUS.
		/// </summary>
		public const ushort CUTMODE_NORMAL = 0;
		public const ushort CUTMODE_HALF = 1;
		public const ushort CUTMODE_HALF_HALF = 2;
		/// <summary>
		/// Each 1CUT value is the matching base mode with bit 0x80 set: 0x80 | CUTMODE_HALF (1)
		/// gives 0x81, and masking with 0x7F gets back 1.
		/// </summary>
		public const ushort CUTMODE_1CUT_NORMAL = 0x80;
		public const ushort CUTMODE_1CUT_HALF = 0x81;
		public const ushort CUTMODE_1CUT_HALF_HALF = 0x82;

		/// <summary>
		/// Passed by reference to ColorAdjust and ColorSense; the wrapper checks no ranges, so each
		/// short reaches the native side as given.
		/// </summary>
		public struct COLORADJUST
		{
			public short nRed;
			public short nGreen; 
			public short nBlue;
			public short nDark;
			public short nLight;
			public short nSharpness;
			public short nGamma;
		}
		
		/// <summary>
		/// A ushort count followed by one OUTPUTPOINT stored inline rather than through a pointer;
		/// all fields are byte-aligned after the count, so the native size is 2 + 1292 = 1294
		/// bytes.
		/// </summary>
		public struct CONNECTIONINFO
		{
			public ushort wNumOutputPoints;
			public OUTPUTPOINT pOutputPoints;
		}
		
		public struct LUTDATA
		{
			public byte wLutType;
			/// <summary>
			/// Marshaled inline as exactly 768 bytes, so allocate the managed array with 768
			/// elements before passing the struct.
			/// </summary>
			[System.Runtime.InteropServices.MarshalAs(
				System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 768)]
			public byte[] bLutDATA;
		}
		
		/// <summary>
		/// Two fixed inline byte buffers, 268 and then 1024 bytes, make a 1292-byte native block;
		/// the paths stay raw bytes because the marshaler applies no text encoding to them.
		/// </summary>
		public struct OUTPUTPOINT
		{
			[System.Runtime.InteropServices.MarshalAs(
				System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 268)]
			public byte[] cDevicePath;
			[System.Runtime.InteropServices.MarshalAs(
				System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 1024)]
			public byte[] cLinkPath;
		}
		
		/// <summary>
		/// Fields declared bool marshal by default as 4-byte Win32 BOOL values, here and in every
		/// struct below, so any nonzero native int reads as true.
		/// </summary>
		public struct PALETTEDATA
		{
			public bool fNoRedData; 
			public bool fNoGreenData; 
			public bool fNoBlueData;
		}
		
		public struct PAPERTYPE
		{
			public byte bPaperSize; 
			public byte bPaperType;
		}
		
		/// <summary>
		/// STATUS1, STATUS2, PALETTEDATA, RIBBONTYPE and PAPERTYPE are embedded by value, so their
		/// fields sit inline in the native block in exactly this order.
		/// </summary>
		public struct PRINTERSTATUS
		{
			public bool fPrinting;
			public byte bCurrentPrintingNumber;
			public byte bCurrentPrintingColor;
			public STATUS1 Status1;
			public STATUS2 Status2;
			public PALETTEDATA PaletteData;
			public RIBBONTYPE RibbonType;
			public PAPERTYPE PaperType;

			/// <summary>
			/// These fields come after the nested structs, so moving any of them shifts every later
			/// offset that CheckStatus writes to.
			/// </summary>
			public ushort wMaxPrintPixelHorz;
			public ushort wMaxPrintPixelVert;
			public bool fMemoryQueueFull;
			public ushort wRemainingRibbon;
			public ushort wCutMode;
		}
		
		/// <summary>
		/// Every field is ushort except bSplit, which is a byte; keep that type, or the offset of
		/// wCutMode after it shifts.
		/// </summary>
		public struct PRNCTRLINFO
		{
			public ushort wDataType;
			public ushort wLaminate;
			public ushort wPrintSpeed;
			public ushort wRoll;
			public ushort wXStart;
			public ushort wYStart;
			public ushort wWidth;
			public ushort wHeight;
			public ushort wMargin;
			public ushort wLaminateType;
			public byte bSplit;
			public ushort wCutMode;
		}
		
		public struct RIBBONTYPE
		{
			public byte bMedia;
			public bool fPaperAvailable;
			public bool fOHPAvailable;
			public bool fLaminate;
			public bool fColor;
		}
		
		public struct STATUS1
		{
			public bool fMotorTrouble;
			public bool fPapertrayout;
			public bool fDoorOpen;
			public bool fPaperCoverOut;
			public bool fRibbonCasetteOut;
			public bool fPaperEnd;
			public bool fNoThermalPaper;
			public bool fRibbonEnd;
			public bool fJamming;
			public bool fMediaMismatch; 
		}
		
		public struct STATUS2
		{
			public bool fNoPictureInMemory;
			public bool fStopByKey;
			public bool fHeadStatus;
			public bool fRibbonError;
			public bool fFeeding;
			public bool fPlatenCoverOpen;
			public bool fPaperloadError;
			public bool fPaperEjectError;
		}
	}
}
