/*
 * Adapts the ISonyUpDrApi interface to the UP-DR200 native library: every member forwards its
 * arguments unchanged to the matching SonyUpDr200NativeMethods function and returns its uint code
 * as is, with no checks, conversion or state. SonyUpDr150OutputProfile tries this implementation
 * in RefreshInternal after the UP-DR150 one fails to connect, and treats a result of 0 as success.
 */
using System;
using static ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150;

namespace ValnoRa.DiLand.OutputProfiles.SonyUpDr150
{
	/// <summary>
	/// Summary description for SonyUpDr200Api.
	/// </summary>
	public class SonyUpDr200Api:ISonyUpDrApi
	{
		#region ISonyUpDrApi Membri di

		
		public uint GetConnectionInfo(IntPtr pOutputPoint)
		{
			return SonyUpDr200NativeMethods.GetConnectionInfo(pOutputPoint);
		}

		public uint PrintData(IntPtr pOutputPoint, ref PRNCTRLINFO pPrnCtrlInfo, IntPtr pImageData, IntPtr hWnd)
		{
			return SonyUpDr200NativeMethods.PrintData(pOutputPoint,ref pPrnCtrlInfo,pImageData,hWnd);
		}

		public uint InitializePrinter(IntPtr pOutputPoint, ref PRNCTRLINFO pPrnCtrlInfo)
		{
			return SonyUpDr200NativeMethods.InitializePrinter(pOutputPoint,ref pPrnCtrlInfo);
		}

		/// <summary>
		/// dwDataSize is the byte count of the buffer at pPrintData; the profile passes the whole
		/// raw file length and frees the buffer after the call returns.
		/// </summary>
		public uint SetPrintData(IntPtr pOutputPoint, IntPtr pPrintData, uint dwDataSize)
		{
			return SonyUpDr200NativeMethods.SetPrintData(pOutputPoint,pPrintData,dwDataSize);
		}

		public uint StopPrint(IntPtr pOutputPoint)
		{
			return SonyUpDr200NativeMethods.StopPrint(pOutputPoint);
		}

		public uint Print(IntPtr pOutputPoint)
		{
			return SonyUpDr200NativeMethods.Print(pOutputPoint);
		}

		public uint ColorAdjust(IntPtr pOutputPoint, ref COLORADJUST pColorAdjust, IntPtr pvDst, IntPtr pvSrc, ushort wFormat, ushort wWidth, ushort wHeight)
		{
			return SonyUpDr200NativeMethods.ColorAdjust(pOutputPoint,ref pColorAdjust,pvDst,pvSrc,wFormat,wWidth,wHeight);
		}

		public uint ColorSense(IntPtr pOutputPoint, ref COLORADJUST pColorAdjust)
		{
			return SonyUpDr200NativeMethods.ColorSense(pOutputPoint,ref pColorAdjust);
		}

		public uint SetQuantity(IntPtr pOutputPoint, byte bPrintQuantity)
		{
			return SonyUpDr200NativeMethods.SetQuantity(pOutputPoint,bPrintQuantity);
		}

		public uint GetPrintingNumber(IntPtr pOutputPoint, out ushort pwPrintingNumber)
		{
			return SonyUpDr200NativeMethods.GetPrintingNumber(pOutputPoint,out pwPrintingNumber);
		}

		/// <summary>
		/// The profile wraps a whole print run between ReservePrinter and ReleasePrinter, releasing
		/// in a finally block once reservation returned 0.
		/// </summary>
		public uint ReservePrinter(IntPtr pOutputPoint)
		{
			return SonyUpDr200NativeMethods.ReservePrinter(pOutputPoint);
		}

		public uint ReleasePrinter(IntPtr pOutputPoint)
		{
			return SonyUpDr200NativeMethods.ReleasePrinter(pOutputPoint);
		}

		/// <summary>
		/// The native call fills the caller's PRINTERSTATUS through the reference; the profile
		/// keeps it as its cached status.
		/// </summary>
		public uint CheckStatus(IntPtr pOutputPoint, ref PRINTERSTATUS pPrinterStatus)
		{
			return SonyUpDr200NativeMethods.CheckStatus(pOutputPoint,ref pPrinterStatus);
		}

		public uint LutGet(IntPtr pOutputPoint, ref LUTDATA pLutData)
		{
			return SonyUpDr200NativeMethods.LutGet(pOutputPoint,ref pLutData);
		}

		public uint LutSend(IntPtr pOutputPoint, ref LUTDATA pLutData)
		{
			return SonyUpDr200NativeMethods.LutSend(pOutputPoint,ref pLutData);
		}
		#endregion
	}
}
