using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using Atalasoft.Imaging;
using Atalasoft.Imaging.ImageProcessing;
using Atalasoft.Imaging.ImageProcessing.Transforms;
using Atalasoft.Imaging.Codec;

namespace ValnoRa.DiLand.OutputProfiles.Shinko
{
	public sealed partial class ShinkoPrintLibrary
	{
		// SDKDEF.h
		#region Const declaration

		// resrverd for system
		public const int kPINFTAG_PAPER = 0;	// GetPrinterInfo, SetPrinterInfo
		public const int kPINFTAG_USBINQ = 2;	// Not use
		public const int kPINFTAG_ENGID = 3;	// GetPrinterInfo
		public const int kPINFTAG_PRINTCNT = 4;	// GetPrinterInfo
		public const int kPINFTAG_SVCINFO = 7;	// GetPrinterInfo
		public const int kPINFTAG_MEMORY = 16;	// GetPrinterInfo
		public const int kPINFTAG_POLISH = 20;	// SetPrinterInfo
		public const int kPINFTAG_LABELINFO = 25;	// GetPrinterInfo, SetPrinterInfo
		public const int kPINFTAG_PREWIND = 30;	// SetPrinterInfo

		// data size for each tag
		public const int kSIZEOF_PINF_PAPERget = 51;
		public const int kSIZEOF_PINF_USBINQget = 48;
		public const int kSIZEOF_PINF_ENGIDget = 16;
		public const int kSIZEOF_PINF_PRINTCNTget = 20;
		public const int kSIZEOF_PINF_SVCINFOget = 6;
		public const int kSIZEOF_PINF_MEMORYget = 16;
		public const int kSIZEOF_PINF_LABELINFOget = 24;

		public const int kSIZEOF_PINF_PAPERset = 10;
		public const int kSIZEOF_PINF_POLISHset = 2;
		public const int kSIZEOF_PINF_LABELINFOset = 24;
		public const int kSIZEOF_PINF_PREWINDset = 2;


		// format
		public const int kFORMAT_PIXEL_RGB = 3;	// chcusb_imageformat
		public const int kFORMAT_PIXEL_BGR = 4;	// chcusb_imageformat

		// bpp
		public const int kCOMPONENT_RGB = 3;	// chcusb_imageformat

		// rendering intent
		public const int kICC_RI_Perceptual = 0;	//chcusb_seticctable,chcusb_usertables
		public const int kICC_RI_RelativeColorimetric = 1;	//chcusb_seticctable,chcusb_usertables
		public const int kICC_RI_Saturation = 2;	//chcusb_seticctable,chcusb_usertables

		// TYPE
		public const int kSetPrinterTCTbl_CurrentTbl = 2;	//chcusb_setprintertonecurve
		public const int kGetPrinterTCTbl_CurrentTbl = 2;	//chcusb_getprintertonecurve
		/// <summary>
		/// 3 channels x 256 steps = 768 bytes.
		/// </summary>
		public const int kSIZEOF_PRINTER_TONETBL = 256 * 3;	//3ch,256step


		#endregion

		#region api_status.h

		// error code
		public const int kRESULT_NOERROR = 0;		// NO error
		/// <summary>
		/// Codes from 1000 come from the library or the host. Codes from 2000 are printer states
		/// and printer errors.
		/// </summary>
		public const int kRESULT_MEMFULLERR = 1000;	// Memory full
		public const int kRESULT_USBNOTFOUND = 1002;	// Cannot load USB DLL
		public const int kRESULT_ICCNOTFOUND = 1003;	// Cannot load Icc DLL
		public const int kRESULT_OPENPORT = 1004;	// Cannot open USB port
		public const int kRESULT_FILEACCESS = 1005;	// Cannot access the specified file
		public const int kRESULT_PRMERROR = 1006;	// The specified param is not available
		public const int kRESULT_NOTFOUND = 1008;	// Printer with selected num is not found or not selected
		public const int kRESULT_TANKNOTFOUND = 1010;	// Cannot load SDKTankAPI DLL
		public const int kRESULT_PARAMNOTFOUND = 1011;	// Cannot find parameter definition file to use in SDKTankAPI DLL
		public const int kRESULT_MUTEX_Wait = 1500;	// Printer is used by another app
		public const int kRESULT_THREAD_MAX = 1501;	// Cannot generate new thread
		public const int kRESULT_THREAD_Used = 1502;	// Now thread is loading

		// printer status
		public const int kRESULT_READY = 0;		// Ready to print
		public const int kRESULT_NOTCONNECT = 2000;	// Printer Error - The connecting printer is not DS621S series
		public const int kRESULT_BUSY = 2100;		// Printer is busy
		public const int kRESULT_WAIT_WindingRibbonErr = 2202;	// Ribbon winding
		public const int kRESULT_WAIT_OffLineErr = 2204;	// Operation panel is being used
		public const int kRESULT_WAIT_InitializeErr = 2205;	// Printer is initializing at the power-on time

		// printer error
		public const int kRESULT_OPECALL_UNKNOWNPAPER = 2301;	// Unknown Paper(not support the specified paper)
		public const int kRESULT_OPECALL_PaperEmptyErr = 2305;	// Paper Empty
		public const int kRESULT_OPECALL_InkEmptyErr = 2306;	// Ink Empty
		public const int kRESULT_OPECALL_PaperJamErr = 2307;	// Paper Jam
		public const int kRESULT_OPECALL_UpperCoverOpenErr = 2309;	// Upper Cover is open
		public const int kRESULT_OPECALL_SECURITY_CardOutErr = 2401;	// No security card
		public const int kRESULT_OPECALL_SECURITY_CardDiffErr = 2402;	// No corresponded card
		public const int kRESULT_OPECALL_SECURITY_CardZeroErr = 2403;	// No remaining print count in a card

		// printer fatal error
		public const int kRESULT_SVCCALL = 2500;	// Call maintenance staff
		public const int kRESULT_SVCCALL_UNKOWN = 2504;	// Unexpected error

		// communication error
		public const int kRESULT_USB_CommErr = 2600;	// USB communication error

		#endregion

		private int _errorCode = ShinkoPrintLibrary.kRESULT_NOERROR;
		public int ErrorCode
		{
			get { return _errorCode; }
		}

		/// <summary>
		/// Codes outside the table give an empty string. The cast to ushort keeps every listed code
		/// unchanged.
		/// </summary>
		public string ErrorCodeDescription
		{
			get { return GetStatusMeaning((ushort)_errorCode); }
		}

		private int _remainingPrints = 0;
		public int RemainingPrints
		{
			get { return _remainingPrints; }
			set { _remainingPrints = value; }
		}

		private int _installedPaper = 0;
		/// <summary>
		/// Paper codes not listed here give an empty name.
		/// </summary>
		public string InstalledPaperName
		{
			get
			{
				switch (_installedPaper)
				{
					case 0: return "4x6";
					case 1: return "5x3.5";
					case 3: return "2L";
					case 5: return "6x9";
					default: return "";
				}
			}
		}

		public int InstalledPaperCode
		{
			get { return _installedPaper; }
		}

		private int _printedCopies = 0;
		public int PrintedCopies
		{
			get { return _printedCopies; }
		}

		private Size _imagePrintSize;
		public Size ImagePrintSize
		{
			get { return _imagePrintSize; }
		}

		private int _isPrinting = 0;
		/// <summary>
		/// True only when the status from the last Refresh was kRESULT_BUSY.
		/// </summary>
		public bool IsPrinting
		{
			get { return _isPrinting == kRESULT_BUSY; }
		}

		public static string GetStatusMeaning(ushort status)
		{
			switch (status)
			{
				case kRESULT_MEMFULLERR: return "Memory Full";
				case kRESULT_USBNOTFOUND: return "Cannot load SDKUsbCtrl DLL";
				case kRESULT_ICCNOTFOUND: return "Cannot load SDKColorMatch DLL";
				case kRESULT_OPENPORT: return "Cannot open USB port";
				case kRESULT_FILEACCESS: return "Cannot access the specified profile";
				case kRESULT_PRMERROR: return "The specified parameter is not available";
				case kRESULT_NOTFOUND: return "Printer with selected number is not found";
				case kRESULT_TANKNOTFOUND: return "Cannot load SDKTankAPI DLL";
				case kRESULT_PARAMNOTFOUND: return "Cannot find paremeter definition file to use in SDKTankAPI DLL";
				case kRESULT_MUTEX_Wait: return "Printer is used by another process";
				case kRESULT_THREAD_MAX: return "Cannot generate new thread";
				case kRESULT_THREAD_Used: return "Now thread is loading";
				case kRESULT_READY: return "The printer is ready";
				case kRESULT_NOTCONNECT: return "The printer cannot recognized";
				case kRESULT_BUSY: return "The printer is busy";
				case kRESULT_WAIT_WindingRibbonErr: return "The ink ribbon is being taken up";
				case kRESULT_WAIT_OffLineErr: return "The operator panel is being used";
				case kRESULT_WAIT_InitializeErr: return "The printer is initializing at the power-on time";
				case kRESULT_OPECALL_UNKNOWNPAPER: return "The specified paper information is not available currently";
				case kRESULT_OPECALL_PaperEmptyErr: return "No paper";
				case kRESULT_OPECALL_InkEmptyErr: return "No ink ribbon";
				case kRESULT_OPECALL_PaperJamErr: return "Paper Jam";
				case kRESULT_OPECALL_UpperCoverOpenErr: return "Cover open";
				case kRESULT_OPECALL_SECURITY_CardOutErr: return "No security card";
				case kRESULT_OPECALL_SECURITY_CardDiffErr: return "No corresponded card";
				case kRESULT_OPECALL_SECURITY_CardZeroErr: return "No remaining print count in the card";
				case kRESULT_SVCCALL: return "Serviceman call";
				case kRESULT_SVCCALL_UNKOWN: return "Undefined error";
				case kRESULT_USB_CommErr: return "USB communication error";
				default: return string.Empty;
			}
		}

		#region PInvoke

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_open(ref ushort rResult);
		/// <summary>
		/// Open USB port.
		/// </summary>
		/// <param name="rResult">Result code</param>
		/// <returns>true if success, false if failure</returns>
		public static bool Open(ref ushort rResult)
		{
			return chcusb_open(ref rResult);
		}

		[DllImport("CHCUSB.dll")]
		private static extern void chcusb_close();
		/// <summary>
		/// Close USB port.
		/// </summary>
		public static void Close()
		{
			chcusb_close();
		}

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_resetPrinter(ushort rResult);
		/// <summary>
		/// Reset USB interface.
		/// </summary>
		/// <param name="rResult">Result code</param>
		/// <returns>true if success, false if failure</returns>
		public static bool ResetPrinter(ushort rResult)
		{
			return chcusb_resetPrinter(rResult);
		}

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_status(ref ushort rResult);
		/// <summary>
		/// Access the printer and get status..
		/// </summary>
		/// <param name="rResult">Result code. kRESULT_READY is set if the printer is ready to print.
		/// Refer to the printer status code list</param>
		/// <returns>true if success, false if failure</returns>
		public static bool GetStatus(ref ushort rResult)
		{
			return chcusb_status(ref rResult);
		}

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_statusAll(byte[] rIdArray, IntPtr rResultArray);
		public static bool GetStatusAll(byte[] rIdArray, IntPtr rResultArray)
		{
			return chcusb_statusAll(rIdArray, rResultArray);
		}

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_blinkLED(ref ushort rResult);
		/// <summary>
		/// Make the main LED of printer blink.
		/// </summary>
		/// <param name="rResult">Result code</param>
		/// <returns>true if success, false if failure</returns>
		public static bool BlinkLed(ref ushort rResult)
		{
			return chcusb_blinkLED(ref rResult);
		}

		[DllImport("CHCUSB.dll")]
		private static extern byte chcusb_selectPrinter(byte printerId, ref ushort rResult);
		/// <summary>
		/// Select a printer to use.
		/// </summary>
		/// <param name="printerId">The printer to use is specified by the return value of chcusb_listuprinter</param>
		/// <param name="rResult">Result code</param>
		/// <returns>true if success, false if failure</returns>
		public static byte SelectPrinter(byte printerId, ref ushort rResult)
		{
			return chcusb_selectPrinter(printerId, ref rResult);
		}

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_startpage(ref ushort pageID, ref ushort rResult);
		/// <summary>
		/// Start printing.
		/// </summary>
		/// <param name="pageID">The specified page ID can be cancelled by using chcusb_cancelCopies function. After CHC70A_endpage is executed, the page ID is invalid.</param>
		/// <param name="rResult">Result code</param>
		/// <returns>true if success, false if failure</returns>
		public static bool StartPage(ref ushort pageID, ref ushort rResult)
		{
			return chcusb_startpage(ref pageID, ref rResult);
		}

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_endpage(ref ushort rResult);
		public static bool EndPage(ref ushort rResult)
		{
			return chcusb_endpage(ref rResult);
		}

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_write(byte[] data, ref uint writeSize, ref ushort rResult);
		/// <summary>
		/// Send one line of compressed raw data
		/// </summary>
		/// <param name="data">Image data array</param>
		/// <param name="writeSize">In: one line byte file size, Out: line byte file size sent to the printer</param>
		/// <param name="rResult">Result code</param>
		/// <returns>true if success, false if failure</returns>
		public static bool Write(byte[] data, ref uint writeSize, ref ushort rResult)
		{
			return chcusb_write(data, ref writeSize, ref rResult);
		}

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_imageformat(ushort format, ushort ncomp, ushort depth, ushort width, ushort height, ref ushort rResult);
		/// <summary>
		/// Specify the format of an image which will be printed
		/// </summary>
		/// <param name="format">0: raw format only, 1-2: reserved, 3: kFORMAT_PIXEL_RGB, 4: kFORMAT_PIXEL_BGR</param>
		/// <param name="ncomp">Byte number per pixel. 3 (RGB and BGR) can be specified</param>
		/// <param name="depth">Bit number per pixel. 8 can be  specified</param>
		/// <param name="width">Pixel width of input image</param>
		/// <param name="height">Pixel height of input image</param>
		/// <param name="rResult">result code</param>
		/// <returns>true if success, false if failure</returns>
		public static bool SetImageFormat(ushort format, ushort ncomp, ushort depth, ushort width, ushort height, ref ushort rResult)
		{
			return chcusb_imageformat(format, ncomp, depth, width, height, ref rResult);
		}

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_setPrinterInfo(ushort tagNumber, IntPtr rBuffer, ref uint rLen, ref ushort rResult);
		/// <summary>
		/// Set printer sub-unit information
		/// </summary>
		/// <param name="tagNumber">kPINFTAG_PAPER (= 0), kPINFTAG_POLISH (= 20)</param>
		/// <param name="rBuffer">Sending data buffer</param>
		/// <param name="rLen">Byte size of sending data</param>
		/// <param name="rResult">result code</param>
		/// <returns>true if success, false if failure</returns>
		public static bool SetPrinterInfo(ushort tagNumber, IntPtr rBuffer, ref uint rLen, ref ushort rResult)
		{
			return chcusb_setPrinterInfo(tagNumber, rBuffer, ref rLen, ref rResult);
		}

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_getPrinterInfo(ushort tagNumber, IntPtr rBuffer, ref uint rLen);
		public static bool GetPrinterInfo(ushort tagNumber, IntPtr rBuffer, ref uint rLen)
		{
			return chcusb_getPrinterInfo(tagNumber, rBuffer, ref rLen);
		}

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_useTankDll(ushort useSwitch, ref ushort rResult);
		public static bool UseTankDll(ushort useSwitch, ref ushort rResult)
		{
			return chcusb_useTankDll(useSwitch, ref rResult);
		}

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_copies(ushort copies, ref ushort rResult);
		public static bool SetCopies(ushort copies, ref ushort rResult)
		{
			return chcusb_copies(copies, ref rResult);
		}

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_cancelCopies(ushort pageID, ref ushort rResult);
		public static bool CancelCopies(ushort pageID, ref ushort rResult)
		{
			return chcusb_cancelCopies(pageID, ref rResult);
		}

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_setIcctable(char[] inProfileName, char[] outProfileName, ushort renderingIntents, byte[] inToneR, byte[] inToneG, byte[] inToneB, byte[] outToneR, byte[] outToneG, byte[] outToneB, ref ushort rResult);
		public static bool SetIccTable(char[] inProfileName, char[] outProfileName, ushort renderingIntents, byte[] inToneR, byte[] inToneG, byte[] inToneB, byte[] outToneR, byte[] outToneG, byte[] outToneB, ref ushort rResult)
		{
			return chcusb_setIcctable(inProfileName, outProfileName, renderingIntents, inToneR, inToneG, inToneB, outToneR, outToneG, outToneB, ref rResult);
		}

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_getMtf(char[] filename, IntPtr mtf, ref ushort rResult);
		public static bool GetMtf(char[] filename, IntPtr mtf, ref ushort rResult)
		{
			return chcusb_getMtf(filename, mtf, ref rResult);
		}

		[DllImport("CHCUSB.dll")]
		private static extern void chcusb_setmtf(IntPtr mtf);
		public static void SetMtf(IntPtr mtf)
		{
			chcusb_setmtf(mtf);
		}

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_setPrinterToneCurve(ushort type, IntPtr data, ref ushort rResult);
		public static bool SetPrinterToneCurve(ushort type, IntPtr data, ref ushort rResult)
		{
			return chcusb_setPrinterToneCurve(type, data, ref rResult);
		}

		[DllImport("CHCUSB.dll")]
		private static extern bool chcusb_getPrinterToneCurve(ushort type, IntPtr state, IntPtr data, ref ushort rResult);
		public static bool GetPrinterToneCurve(ushort type, IntPtr state, IntPtr data, ref ushort rResult)
		{
			return chcusb_getPrinterToneCurve(type, state, data, ref rResult);
		}

		[DllImport("CHCUSB.dll")]
		private static extern ushort chcusb_listupPrinter(IntPtr rIdArray);
		/// <summary>
		/// The driver fills a list of printer IDs terminated by 255. The returned 128-byte array
		/// includes that terminator, and the entries after it stay 0.
		/// </summary>
		public static byte[] ListupPrinters()
		{
			IntPtr ipPrinterIds = Marshal.AllocHGlobal(128);
			try
			{
				chcusb_listupPrinter(ipPrinterIds);

				int offset = 0;
				byte id = Marshal.ReadByte(ipPrinterIds, offset);

				byte[] ids = new byte[128];
				ids[0] = id;

				while (id != 255)
				{
					offset++;
					id = Marshal.ReadByte(ipPrinterIds, offset);
					ids[offset] = id;
				}
				return ids;
			}
			finally
			{
				Marshal.FreeHGlobal(ipPrinterIds);
			}
		}

		[DllImport("CHCUSB.dll")]
		private static extern ushort chcusb_listupPrinterLbl(ref LabelNameRec[] rLabelArray);

		/// <summary>
		/// Each label holds a 23-byte name. The dim argument is ignored.
		/// </summary>
		public struct LabelNameRec
		{
			public byte[] LabelName;

			public LabelNameRec(int dim)
			{
				LabelName = new byte[23];
			}
		}

		/// <summary>
		/// Get an array of labels of  printers which work on the computer
		/// </summary>
		/// <param name="rLabelArray">Label name is the return value of CHC701C_ListupPrinterLbl.
		/// The array is terminated by a blank label data</param>
		public static ushort ListupPrinters(ref LabelNameRec[] rLabelArray)
		{
			return chcusb_listupPrinterLbl(ref rLabelArray);
		}

		[DllImport("CHCUSB.dll")]
		private static extern IntPtr chcusb_selectPrinterLbl(IntPtr printerLbl, ref ushort rResult);

		#endregion
		#region .Net methods

		/// <summary>
		/// Writes pixels as packed R, G, B bytes, row by row from the top, with no row padding. The
		/// file is Width * Height * 3 bytes, which is the layout Print declares with
		/// kFORMAT_PIXEL_RGB, 3 components and 8 bits.
		/// </summary>
		public static void ConvertJpegToRaw(string jpegFileName, string rawFileName)
		{
			using (FileStream outputRAW = File.OpenWrite(rawFileName))
			{
				using (Bitmap fotoJpeg = (Bitmap)Image.FromFile(jpegFileName))
				{
					for (int y = 0; y < fotoJpeg.Height; y++)
					{
						for (int x = 0; x < fotoJpeg.Width; x++)
						{
							Color c = fotoJpeg.GetPixel(x, y);

							outputRAW.WriteByte(c.R);
							outputRAW.WriteByte(c.G);
							outputRAW.WriteByte(c.B);
						}
					}
				}
			}
		}

		/// <summary>
		/// Fits the photo to MAX_W x MAX_H. It turns the photo to match the print orientation,
		/// scales it so it covers the whole print area, then centre-crops the overflow. The result
		/// is exactly MAX_W x MAX_H, give or take a pixel lost to integer division.
		/// </summary>
		public static AtalaImage PreparaFoto(string nomeFile, int MAX_W, int MAX_H)
		{
			AtalaImage img = new AtalaImage(nomeFile);
			bool centraImmagineCrop = false;
			bool disabilitaTolleranza = true;
			bool ruotaImmagine = false;
			int w = img.Width;
			int h = img.Height;

			//Inversione Orizzontale/Verticale
			if ((h > w && MAX_H < MAX_W) || (h < w && MAX_H > MAX_W))
			{
				RotateCommand cmdRotation = new RotateCommand(90.0);
				img = cmdRotation.ApplyToImage(img);
				w = img.Width;
				h = img.Height;
			}

			//Adattamento al rapporto MAX_W x MAX_H
			if (w >= MAX_W || h >= MAX_H || disabilitaTolleranza)
			{
				double rapporto1 = (double)h / (double)w;
				double rapporto2 = (double)MAX_H / (double)MAX_W;

				// Example: for a 1200x1800 target, rapporto2 is 1.5. A 2000x2000 photo gives
				// rapporto1 = 1.0, so this is false, and the negation below makes it true.
				ruotaImmagine = rapporto1 > rapporto2;

				// With centraImmagineCrop false, the comparison is inverted so the side that fills
				// the target is the one that makes the other side overflow. The photo covers the
				// print rather than fitting inside it. In the example, h = 1800 and w = 2000 *
				// 1800 / 2000 = 1800.
				if (!centraImmagineCrop)
					ruotaImmagine = !ruotaImmagine;

				if (ruotaImmagine)
				{
					h = MAX_H;
					// Integer arithmetic truncates. The original dimensions are multiplied before
					// dividing, so the aspect ratio is kept to within one pixel.
					w = img.Width * MAX_H / img.Height;
				}
				else
				{
					w = MAX_W;
					h = img.Height * MAX_W / img.Width;
				}

				ResampleCommand cmdResample = new ResampleCommand(new Size(w, h));
				img = cmdResample.ApplyToImage(img);
			}

			//Ritaglio
			int cropX = 0;
			int cropY = 0;
			int cropW = img.Width;
			int cropH = img.Height;
			bool cropped = false;

			// Continuing the example, width 1800 is greater than 1200, so cropX = (1800 - 1200) /
			// 2 = 300 and the centre 1200x1800 is kept.
			if (img.Width > MAX_W)
			{
				cropX = ((w - MAX_W) / 2);
				cropW = MAX_W;
				cropped = true;
			}

			if (img.Height > MAX_H)
			{
				cropY = ((h - MAX_H) / 2);
				cropH = MAX_H;
				cropped = true;
			}

			if (cropped)
			{
				CropCommand cmdCrop = new CropCommand(new Rectangle(cropX, cropY, cropW, cropH));
				img = cmdCrop.ApplyToImage(img);
			}

			return img;
		}

		/// <summary>
		/// Configures the printer in a fixed order before StartPage: paper, lamination, image
		/// format, ICC profiles, sharpness, tank DLL, then copies. Only after StartPage does it
		/// stream the raw file and call EndPage. Any step that fails stores its result code in
		/// ErrorCode and abandons the job. The number in each log line identifies the step.
		/// </summary>
		public void Print(string filename, ushort copies)
		{
			ushort rResult = 0;
			_errorCode = kRESULT_NOERROR;

			string appPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

			string inProfile = Path.Combine(appPath, @"IccProfile\SHINKO_LUT_Profile_A17D50.icc");
			string outProfile = Path.Combine(appPath, @"IccProfile\SHINKO_CHC-S9045-5A_1.ICC");
			string filename_mtf = Path.Combine(appPath, @"SmplMtf.txt");

			Log("inProfile: " + inProfile);
			Log("outProfile: " + outProfile);
			Log("mtf: " + filename_mtf);

			char[] charArray_in_prof = inProfile.ToCharArray();
			char[] charArray_out_prof = outProfile.ToCharArray();

			WaitUntilPrinterReady();

			//push_button
			if (GetStatus(ref rResult) == false)
			{
				_errorCode = rResult;
				Log("1 " + rResult.ToString());
				return;
			}

			uint pinfLen = kSIZEOF_PINF_PAPERset;
			IntPtr pinfBuff = IntPtr.Zero;
			pinfBuff = Marshal.AllocHGlobal((int)pinfLen);
			Marshal.Copy(new byte[pinfLen], 0, pinfBuff, (int)pinfLen);
			try
			{
				// Paper block layout: byte 0 is the paper code, bytes 1-2 are the width and bytes
				// 3-4 the height, as native-endian 16-bit values. Bytes 5 and 6 are flags.
				Marshal.WriteByte(pinfBuff, 0, (byte)InstalledPaperCode);

				Marshal.WriteInt16(pinfBuff, 1, (short)ImagePrintSize.Width);
				Marshal.WriteInt16(pinfBuff, 3, (short)ImagePrintSize.Height);
				Marshal.WriteByte(pinfBuff, 5, 0X01);
				Marshal.WriteByte(pinfBuff, 6, 0X00);

				//printer info
				if (SetPrinterInfo(kPINFTAG_PAPER, pinfBuff, ref pinfLen, ref rResult) == false)
				{
					_errorCode = rResult;
					Log("2 " + rResult.ToString());
					return;
				}
			}
			finally
			{
				Marshal.FreeHGlobal(pinfBuff);
			}

			//lamite
			pinfLen = 2;
			// A polish value of 0 is sent under kPINFTAG_POLISH, which has a 2-byte data size.
			short pinfData = 0;
			IntPtr pinfBuff_lam = Marshal.AllocHGlobal(2);
			Marshal.WriteInt16(pinfBuff_lam, pinfData);

			if (SetPrinterInfo(kPINFTAG_POLISH, pinfBuff_lam, ref pinfLen, ref rResult) == false)
			{
				_errorCode = rResult;
				Log("3 " + rResult.ToString());
				return;
			}

			//push_button
			if (GetStatus(ref rResult) == false)
			{
				_errorCode = rResult;
				Log("4 " + rResult.ToString());
				return;
			}

			//Image format
			if (SetImageFormat(kFORMAT_PIXEL_RGB, kCOMPONENT_RGB, 8, (ushort)ImagePrintSize.Width, (ushort)ImagePrintSize.Height, ref rResult) == false)
			{
				_errorCode = rResult;
				Log("5 " + rResult.ToString());
				return;
			}

			//IccTable
			if (SetIccTable(charArray_in_prof, charArray_out_prof, kICC_RI_Perceptual, null, null, null, null, null, null, ref rResult) == false)
			{
				_errorCode = rResult;
				Log("6 " + rResult.ToString());
				return;
			}

			//Sharpness
			char[] charArray_mtf_filename = filename_mtf.ToCharArray();

			// Holds the sharpness table read from SmplMtf.txt: 12 entries for each of 3 channels.
			IntPtr mtf = Marshal.AllocHGlobal(12 * 3);
			if (GetMtf(charArray_mtf_filename, mtf, ref rResult) == false)
			{
				_errorCode = rResult;
				return;
			}

			SetMtf(mtf);

			if (UseTankDll(1, ref rResult) == false)
			{
				_errorCode = rResult;
				Log("7 " + rResult.ToString());
				return;
			}


			if (SetCopies(copies, ref rResult) == false)
			{
				_errorCode = rResult;
				Log("8 " + rResult.ToString());
				return;
			}

			ushort pageID = 0;
			if (StartPage(ref pageID, ref rResult) == false)
			{
				_errorCode = rResult;
				Log("9 " + rResult.ToString());
				return;
			}

			using (FileStream fileStream = new System.IO.FileStream(filename, FileMode.Open))
			{
				using (BinaryReader br = new BinaryReader(fileStream))
				{
					uint totalByteRead = 0;
					// The job ends once the byte counts reported by the driver add up to Width *
					// Height * 3. Example: a 1200x1800 print is 3600 bytes per line and 6,480,000
					// bytes in total.
					uint imgFileSize_a = (uint)(ImagePrintSize.Width * ImagePrintSize.Height * 3);
					uint read_a = (uint)(ImagePrintSize.Width * 3);
					byte[] writeData = null;

					int byteRead_size = (ImagePrintSize.Width * 3);
					do
					{
						writeData = br.ReadBytes(byteRead_size);

						// read_a is in/out. It goes in as the line length, and the driver replaces
						// it with the number of bytes actually sent, which is what gets added to
						// the total.
						if (Write(writeData, ref read_a, ref rResult) == false)
						{
							_errorCode = rResult;
							Log("10 " + rResult.ToString());
							return;
						}

						totalByteRead += read_a;
					} while (imgFileSize_a > totalByteRead);
				}
			}

			if (EndPage(ref rResult) == false)
			{
				_errorCode = rResult;
				Log("11 " + rResult.ToString());
				return;
			}
		}

		/// <summary>
		/// Opens the port, fits the photo to ImagePrintSize, saves it as a JPEG at quality 96,
		/// converts it to raw RGB and prints it. The temporary files are relative to the current
		/// directory. They are deleted even if Print throws. Refresh runs only if Print returns
		/// normally.
		/// </summary>
		public void PrintImage(string filename, ushort copies)
		{
			ushort rResult = 0;
			if (Open(ref rResult) == false)
			{
				_errorCode = rResult;
				return;
			}

			AtalaImage myImage = ShinkoPrintLibrary.PreparaFoto(filename, this.ImagePrintSize.Width, this.ImagePrintSize.Height);
			myImage.Save("temp.jpg", new JpegEncoder(96), null);

			ConvertJpegToRaw("temp.jpg", "temp.raw");
			try
			{
				Print("temp.raw", copies);
				int printError = _errorCode;
				Refresh();
				if (printError != kRESULT_NOERROR)
					_errorCode = printError;
			}
			finally
			{
				File.Delete("temp.jpg");
				File.Delete("temp.raw");
			}
		}

		/// <summary>
		/// Blocks for as long as the status reads BUSY. If GetStatus fails, rResult keeps its
		/// previous value.
		/// </summary>
		public void WaitUntilPrinterReady()
		{
			ushort rResult = 0;
			do
			{
				GetStatus(ref rResult);
				Log("waitUntilPrinterReady " + rResult.ToString());
			} while (rResult == kRESULT_BUSY);
		}

		/// <summary>
		/// The inverse of WaitUntilPrinterReady: loops until the printer reports BUSY.
		/// </summary>
		public void WaitPrint()
		{
			ushort rResult = 0;
			do
			{
				GetStatus(ref rResult);
				Log("waitPrint " + rResult.ToString());
			} while (rResult != kRESULT_BUSY);
		}

		/// <summary>
		/// The remaining count is the 32-bit value at offset 16 of the 20-byte PRINTCNT block. It
		/// is set to 0 when the driver call fails.
		/// </summary>
		public void GetRemainingPrints()
		{
			IntPtr pinfBuff = IntPtr.Zero;
			pinfBuff = Marshal.AllocHGlobal(kSIZEOF_PINF_PRINTCNTget);
			uint pinfLen = kSIZEOF_PINF_PRINTCNTget;
			int count = 0;

			if (ShinkoPrintLibrary.chcusb_getPrinterInfo(ShinkoPrintLibrary.kPINFTAG_PRINTCNT, pinfBuff, ref pinfLen))
				count = Marshal.ReadInt32(pinfBuff, 16);

			Marshal.FreeHGlobal(pinfBuff);

			_remainingPrints = count;
		}

		/// <summary>
		/// The same status value feeds both ErrorCode and the IsPrinting flag. The remaining prints
		/// and installed paper are then read from the printer again.
		/// </summary>
		public void Refresh()
		{
			ushort rResult = 0;
			GetStatus(ref rResult);
			_errorCode = rResult;
			_isPrinting = rResult;
			GetRemainingPrints();
			GetInstalledPaper();
		}

		#endregion

		void Log(string s)
		{
		}

		public class ShinkoException : Exception
		{
			public ShinkoException()
			{
			}

			public ShinkoException(string message)
				: base(message)
			{
			}

			public ShinkoException(string message, Exception innerException)
				: base(message, innerException)
			{
			}
		}
	}
}
