/*
 * Declares the functions exported by CTRL200.DLL for platform invoke, each bound by an EntryPoint
 * equal to the method name and returning a uint result code. Structures are passed by reference so
 * the native side can read and fill them, and the out ushort receives a value. No calling
 * convention or character set is given, so the defaults apply; the library is loaded on the first
 * call, and a missing library or entry point surfaces then as an exception.
 */
using System;
using static ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.OutputProfiles.SonyUpDr150
{
	/// <summary>
	/// Summary description for SonyUpDr200NativeMethods.
	/// </summary>
	public sealed class SonyUpDr200NativeMethods
	{
		[DllImport("CTRL200.DLL", EntryPoint="GetConnectionInfo")]
		public static extern uint GetConnectionInfo(IntPtr pOutputPoint);
		[DllImport("CTRL200.DLL", EntryPoint="PrintData")]
		public static extern uint PrintData(IntPtr pOutputPoint,ref PRNCTRLINFO pPrnCtrlInfo,IntPtr pImageData,IntPtr hWnd);
		[DllImport("CTRL200.DLL", EntryPoint="InitializePrinter")]
		public static extern uint InitializePrinter(IntPtr pOutputPoint,ref PRNCTRLINFO pPrnCtrlInfo); 
		/// <summary>
		/// pPrintData must point to unmanaged memory holding dwDataSize bytes for the duration of
		/// the call.
		/// </summary>
		[DllImport("CTRL200.DLL", EntryPoint="SetPrintData")]
		public static extern uint SetPrintData(IntPtr pOutputPoint,IntPtr pPrintData,uint dwDataSize);
		[DllImport("CTRL200.DLL", EntryPoint="StopPrint")]
		public static extern uint StopPrint(IntPtr pOutputPoint);
		[DllImport("CTRL200.DLL", EntryPoint="Print")]
		public static extern uint Print(IntPtr pOutputPoint);
		[DllImport("CTRL200.DLL", EntryPoint="ColorAdjust")]
		public static extern uint ColorAdjust(IntPtr pOutputPoint,ref COLORADJUST pColorAdjust,IntPtr pvDst,IntPtr pvSrc,ushort wFormat,ushort wWidth,ushort wHeight);
		[DllImport("CTRL200.DLL", EntryPoint="ColorSense")]
		public static extern uint ColorSense(IntPtr pOutputPoint,ref COLORADJUST pColorAdjust);
		[DllImport("CTRL200.DLL", EntryPoint="SetQuantity")]
		public static extern uint SetQuantity(IntPtr pOutputPoint, byte bPrintQuantity);
		[DllImport("CTRL200.DLL", EntryPoint="GetPrintingNumber")]
		public static extern uint GetPrintingNumber(IntPtr pOutputPoint, out ushort pwPrintingNumber);
		[DllImport("CTRL200.DLL", EntryPoint="ReservePrinter")]
		public static extern uint ReservePrinter(IntPtr pOutputPoint);
		[DllImport("CTRL200.DLL", EntryPoint="ReleasePrinter")]
		public static extern uint ReleasePrinter(IntPtr pOutputPoint);
		/// <summary>
		/// The PRINTERSTATUS layout must match the native structure, since it is marshalled by
		/// reference in both directions.
		/// </summary>
		[DllImport("CTRL200.DLL", EntryPoint="CheckStatus")]
		public static extern uint CheckStatus(IntPtr pOutputPoint, ref PRINTERSTATUS pPrinterStatus);
		[DllImport("CTRL200.DLL", EntryPoint="LutGet")]
		public static extern uint LutGet(IntPtr pOutputPoint,ref LUTDATA pLutData);
		[DllImport("CTRL200.DLL", EntryPoint="LutSend")]
		public static extern uint LutSend(IntPtr pOutputPoint,ref LUTDATA pLutData);

	}
}
