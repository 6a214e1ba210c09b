/*
 * Exposes the native printer-control functions as instance methods of a class implementing
 * ISonyUpDrApi. Each method passes its arguments unchanged to the static import of the same name
 * in SonyUpDr150NativeMethods and returns the uint status code as is, with no checks, retries or
 * state of its own. The methods all take a pOutputPoint pointer, and ref and out arguments carry
 * native results back through the caller's variables.
 */
using System;

namespace ValnoRa.DiLand.OutputProfiles.SonyUpDr150
{
	public class SonyUpDr150Api : ISonyUpDrApi
	{
		/// <summary>
		/// pOutputPoint is an unmanaged address, so the memory behind it must stay valid and
		/// unmoved during the call, for example memory from Marshal.AllocHGlobal or a pinned
		/// handle.
		/// </summary>
		public uint	GetConnectionInfo(IntPtr pOutputPoint)
		{
			return ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150NativeMethods.GetConnectionInfo(pOutputPoint);
		}
        /// <summary>
        /// pImageData and hWnd go through untouched, so IntPtr.Zero reaches the native side as a
        /// null pointer.
        /// </summary>
        public uint PrintData(IntPtr pOutputPoint, 
            ref SonyUpDr150.PRNCTRLINFO pPrnCtrlInfo,
            IntPtr pImageData, IntPtr hWnd)
        {
            return ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150NativeMethods.PrintData(pOutputPoint, ref pPrnCtrlInfo, pImageData, hWnd);
        }

        public uint InitializePrinter(IntPtr pOutputPoint, 
            ref SonyUpDr150.PRNCTRLINFO pPrnCtrlInfo)
        {
            return ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150NativeMethods.InitializePrinter(pOutputPoint, ref pPrnCtrlInfo);
        }

        /// <summary>
        /// The pointer and byte count go through as given; nothing here checks dwDataSize against
        /// the buffer behind pPrintData.
        /// </summary>
        public uint SetPrintData(IntPtr pOutputPoint,
            IntPtr pPrintData, uint dwDataSize)
        {
            return ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150NativeMethods.SetPrintData(pOutputPoint, pPrintData, dwDataSize);
        }

        public uint StopPrint(IntPtr pOutputPoint)
        {
            return ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150NativeMethods.StopPrint(pOutputPoint);
        }

        public uint Print(IntPtr pOutputPoint)
        {
            return ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150NativeMethods.Print(pOutputPoint);
        }

        /// <summary>
        /// Nothing here checks the buffers behind pvDst and pvSrc against wWidth and wHeight before
        /// the native call.
        /// </summary>
        public uint ColorAdjust(IntPtr pOutputPoint, ref SonyUpDr150.COLORADJUST pColorAdjust, IntPtr pvDst, IntPtr pvSrc, 
            ushort wFormat, ushort wWidth, ushort wHeight)
        {
            return ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150NativeMethods.ColorAdjust(pOutputPoint, ref pColorAdjust, pvDst, pvSrc, wFormat, wWidth, wHeight);
        }

        public uint ColorSense(IntPtr pOutputPoint, ref SonyUpDr150.COLORADJUST pColorAdjust)
        {
            return ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150NativeMethods.ColorSense(pOutputPoint, ref pColorAdjust);
        }

        public uint SetQuantity(IntPtr pOutputPoint, byte bPrintQuantity)
        {
            return ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150NativeMethods.SetQuantity(pOutputPoint, bPrintQuantity);
        }

        /// <summary>
        /// The marshaler assigns the out value from the native side even when the returned code is
        /// not a success, so check the code before using the number.
        /// </summary>
        public uint GetPrintingNumber(IntPtr pOutputPoint, out ushort pwPrintingNumber)
        {
            return ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150NativeMethods.GetPrintingNumber(pOutputPoint, out pwPrintingNumber);
        }

        public uint ReservePrinter(IntPtr pOutputPoint)
        {
            return ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150NativeMethods.ReservePrinter(pOutputPoint);
        }

        public uint ReleasePrinter(IntPtr pOutputPoint)
        {
            return ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150NativeMethods.ReleasePrinter(pOutputPoint);
        }

        /// <summary>
        /// PRINTERSTATUS has bool fields, so it is copied into native memory and back after the
        /// call instead of being pinned; the caller's struct shows the result only once the call
        /// returns.
        /// </summary>
        public uint CheckStatus(IntPtr pOutputPoint, ref SonyUpDr150.PRINTERSTATUS pPrinterStatus)
        {
            return ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150NativeMethods.CheckStatus(pOutputPoint, ref pPrinterStatus);
        }

        public uint LutGet(IntPtr pOutputPoint, ref SonyUpDr150.LUTDATA pLutData)
        {
            return ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150NativeMethods.LutGet(pOutputPoint, ref pLutData);
        }

        /// <summary>
        /// LutGet and LutSend use the same LUTDATA struct, whose bLutDATA array needs 768 elements
        /// for its fixed-size marshaling.
        /// </summary>
        public uint LutSend(IntPtr pOutputPoint, ref SonyUpDr150.LUTDATA pLutData)
        {
            return ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150NativeMethods.LutSend(pOutputPoint, ref pLutData);
        }
    }
}
