/*
 * Declares the static entry points of the native printer control library that the wrapper class
 * forwards to. Every import names the same library and keeps the default settings, so the entry
 * point is the method name, the calling convention is the platform default and no last-error value
 * is captured. The library loads on first use, so a missing DLL or export surfaces then as
 * DllNotFoundException or EntryPointNotFoundException.
 */
using System;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.OutputProfiles.SonyUpDr150
{
    public sealed class SonyUpDr150NativeMethods
    {
      
        [DllImport("CTRL150.DLL")]
        public static extern uint GetConnectionInfo(IntPtr pOutputPoint);
        [DllImport("CTRL150.DLL")]
        public static extern uint PrintData(IntPtr pOutputPoint, ref SonyUpDr150.PRNCTRLINFO pPrnCtrlInfo, IntPtr pImageData, IntPtr hWnd);
        [DllImport("CTRL150.DLL")]
        public static extern uint InitializePrinter(IntPtr pOutputPoint, ref SonyUpDr150.PRNCTRLINFO pPrnCtrlInfo);
        [DllImport("CTRL150.DLL")]
        public static extern uint SetPrintData(IntPtr pOutputPoint, IntPtr pPrintData, uint dwDataSize);
        [DllImport("CTRL150.DLL")]
        public static extern uint StopPrint(IntPtr pOutputPoint);
        [DllImport("CTRL150.DLL")]
        public static extern uint Print(IntPtr pOutputPoint);
        
        /// <summary>
        /// pvDst and pvSrc are passed as bare addresses, so the memory behind them must stay pinned
        /// or unmanaged until the call returns.
        /// </summary>
        [DllImport("CTRL150.DLL")]
        public static extern uint ColorAdjust(IntPtr pOutputPoint, ref SonyUpDr150.COLORADJUST pColorAdjust, IntPtr pvDst, IntPtr pvSrc, ushort wFormat, ushort wWidth, ushort wHeight);
        [DllImport("CTRL150.DLL")]
        public static extern uint ColorSense(IntPtr pOutputPoint, ref SonyUpDr150.COLORADJUST pColorAdjust);
        [DllImport("CTRL150.DLL")]
        public static extern uint SetQuantity(IntPtr pOutputPoint, byte bPrintQuantity);
        /// <summary>
        /// The native side writes the ushort through a pointer that the marshaler copies into the
        /// caller's variable.
        /// </summary>
        [DllImport("CTRL150.DLL")]
        public static extern uint GetPrintingNumber(IntPtr pOutputPoint, out ushort pwPrintingNumber);
        [DllImport("CTRL150.DLL")]
        public static extern uint ReservePrinter(IntPtr pOutputPoint);
        [DllImport("CTRL150.DLL")]
        public static extern uint ReleasePrinter(IntPtr pOutputPoint);
        /// <summary>
        /// Because the struct is passed by ref, any changes the native code makes to it are copied
        /// back into the caller's struct after the call.
        /// </summary>
        [DllImport("CTRL150.DLL")]
        public static extern uint CheckStatus(IntPtr pOutputPoint, ref SonyUpDr150.PRINTERSTATUS pPrinterStatus);
        [DllImport("CTRL150.DLL")]
        public static extern uint LutGet(IntPtr pOutputPoint, ref SonyUpDr150.LUTDATA pLutData);
        [DllImport("CTRL150.DLL")]
        public static extern uint LutSend(IntPtr pOutputPoint, ref SonyUpDr150.LUTDATA pLutData);



    }
}
