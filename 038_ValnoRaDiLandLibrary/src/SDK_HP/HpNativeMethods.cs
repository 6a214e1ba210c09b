/*
 * Declares entry points into the native library hpldrlgl.dll and turns its integer return codes
 * into readable names. The native functions return int status codes, which GetReturnCodeString
 * maps. JobStart receives its job handle by reference, while the job, page, raster and flush calls
 * take an int job handle. CharSet.Ansi marshals every string argument, such as the XML job, page,
 * raster and palette descriptions, as a single-byte ANSI string.
 */
namespace SDK_HP
{
	using System;
	using System.Runtime.InteropServices;
	using System.Text;

	public sealed class HpNativeMethods
	{
		/// <summary>
		/// Callback signature with a pointer to data, its byte count and a user-data pointer, all
		/// passed as raw values. The delegate instance must stay referenced for as long as native
		/// code may call it, or the garbage collector can collect it.
		/// </summary>
		public delegate int PrinterDataProc(IntPtr pPrinterReadyData, int numBytes, IntPtr pUserData);

		[DllImport("hpldrlgl.dll", CharSet=CharSet.Ansi)]
		public static extern int HPDRLGL_JobAbort(int hJob);

		[DllImport("hpldrlgl.dll", CharSet=CharSet.Ansi)]
		public static extern int HPDRLGL_JobEnd(int hJob);

		[DllImport("hpldrlgl.dll", CharSet=CharSet.Ansi)]
		public static extern int HPDRLGL_JobFlush(int hJob);

		/// <summary>
		/// phJob is passed by reference so the native side can write the handle into the caller's
		/// variable.
		/// </summary>
		[DllImport("hpldrlgl.dll", CharSet=CharSet.Ansi)]
		public static extern int HPDRLGL_JobStart(ref int phJob, string pJobInfoXML);

		[DllImport("hpldrlgl.dll", CharSet=CharSet.Ansi)]
		public static extern int HPDRLGL_PageEnd(int hJob);

		[DllImport("hpldrlgl.dll", CharSet=CharSet.Ansi)]
		public static extern int HPDRLGL_PageStart(int hJob, string pPageInfoXML);

		[DllImport("hpldrlgl.dll", CharSet=CharSet.Ansi)]
		public static extern int HPDRLGL_QueryLibraryInfo(ref Header.HPDRLGL_LibraryInfo pLibraryInfo);

		/// <summary>
		/// The StringBuilder serves as a caller-allocated output buffer whose capacity sets its
		/// size; pNumBytesInPrinterInfoXML passes a byte count in and out by reference.
		/// </summary>
		[DllImport("hpldrlgl.dll", CharSet=CharSet.Ansi)]
		public static extern int HPDRLGL_QueryPrinterInfoXML(string pPrinterModel, StringBuilder pPrinterInfoXML, ref int pNumBytesInPrinterInfoXML, string pConditionsXML);

		/// <summary>
		/// pPrinterModels is an unmanaged pointer, so the caller must allocate and free that
		/// memory, while pNumPrinters is passed by reference.
		/// </summary>
		[DllImport("hpldrlgl.dll", CharSet=CharSet.Ansi)]
		public static extern int HPDRLGL_QuerySupportedPrinters(IntPtr pPrinterModels, ref int pNumPrinters, string pFiltersXML);

		[DllImport("hpldrlgl.dll", CharSet=CharSet.Ansi)]
		public static extern int HPDRLGL_RasterEnd(int hJob);

		/// <summary>
		/// pRowData is a raw pointer to one row of pixel data, which the caller must keep valid
		/// during the call.
		/// </summary>
		[DllImport("hpldrlgl.dll", CharSet=CharSet.Ansi)]
		public static extern int HPDRLGL_RasterRow(int hJob, IntPtr pRowData);

		[DllImport("hpldrlgl.dll", CharSet=CharSet.Ansi)]
		public static extern int HPDRLGL_RasterStart(int hJob, string pRasterFormatXML, string pPaletteXML, int offX, int offY, int srcX, int srcY, int dstX, int dstY);

		public HpNativeMethods()
		{
		}

		/// <summary>
		/// Matches codes one at a time: 0 gives "SUCCESS", and -1 to -31 each map to a fixed name,
		/// so -8 gives "BAD_CALL_SEQUENCE". Any other value, including positive ones, gives
		/// "UNDEFINED".
		/// </summary>
		public static string GetReturnCodeString(int returnCode)
		{
			if (returnCode == 0)
			{
				return "SUCCESS";
			}
			if (returnCode == -1)
			{
				return "GENERAL_ERROR";
			}
			if (returnCode == -2)
			{
				return "INVALID_PARAMETERS";
			}
			if (returnCode == -3)
			{
				return "NOT_ENOUGH_MEMORY";
			}
			if (returnCode == -4)
			{
				return "PRINTER_MODEL_NOT_SUPPORTED";
			}
			if (returnCode == -5)
			{
				return "RASTER_FORMAT_NOT_SUPPORTED";
			}
			if (returnCode == -6)
			{
				return "MEDIA_SOURCE_NOT_SUPPORTED";
			}
			if (returnCode == -7)
			{
				return "PRINTMODE_MODE_NOT_SUPPORTED";
			}
			if (returnCode == -8)
			{
				return "BAD_CALL_SEQUENCE";
			}
			if (returnCode == -9)
			{
				return "CONFIG_FILE_MISSING_OR_INVALID";
			}
			if (returnCode == -10)
			{
				return "CALLBACK_FAILED";
			}
			if (returnCode == -11)
			{
				return "MARGIN_TYPE_NOT_SUPPORTED";
			}
			if (returnCode == -12)
			{
				return "RGB_COLOR_MODE_NOT_SUPPORTED";
			}
			if (returnCode == -13)
			{
				return "RGB_COLOR_MANAGEMENT_TYPE_NOT_SUPPORTED";
			}
			if (returnCode == -14)
			{
				return "PRINT_AREA_MODE_NOT_SUPPORTED";
			}
			if (returnCode == -15)
			{
				return "CUTTER_NOT_SUPPORTED";
			}
			if (returnCode == -16)
			{
				return "DRY_TIME_NOT_SUPPORTED";
			}
			if (returnCode == -17)
			{
				return "INK_VOLUME_NOT_SUPPORTED";
			}
			if (returnCode == -18)
			{
				return "RESERVED3";
			}
			if (returnCode == -19)
			{
				return "ACCOUNTING_INFO_NOT_SUPPORTED";
			}
			if (returnCode == -20)
			{
				return "COMMENTS_NOT_SUPPORTED";
			}
			if (returnCode == -21)
			{
				return "RESERVED1";
			}
			if (returnCode == -22)
			{
				return "COPIES_NOT_SUPPORTED";
			}
			if (returnCode == -23)
			{
				return "EXTRA_PASSES_NOT_SUPPORTED";
			}
			if (returnCode == -24)
			{
				return "GLOSS_ENHANCER_NOT_SUPPORTED";
			}
			if (returnCode == -25)
			{
				return "CUSTOM_MEDIA_TYPES_NOT_SUPPORTED";
			}
			if (returnCode == -26)
			{
				return "DIFFERENT_PAGE_DIMENSIONS_NOT_SUPPORTED";
			}
			if (returnCode == -27)
			{
				return "RESERVED2";
			}
			if (returnCode == -28)
			{
				return "ECONO_MODE_NOT_SUPPORTED";
			}
			if (returnCode == -29)
			{
				return "ADVANCED_UNINKLIMITEDNATIVE_NOT_SUPPORTED";
			}
			if (returnCode == -30)
			{
				return "EXTENDEDPM_NOT_SUPPORTED";
			}
			if (returnCode == -31)
			{
				return "ADVANCED_CONTONECMYKPATH_NOT_SUPPORTED";
			}
			return "UNDEFINED";
		}

		public static void Log(string msg)
		{
		}
	}
}
