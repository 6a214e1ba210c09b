/*
 * Declares the printer operations of an output-point backend. Each operation takes the
 * output-point pointer first and returns a uint status code, with any result data passed back
 * through ref or out parameters. The struct types come from the static import of SonyUpDr150.
 */
using System;
using static ValnoRa.DiLand.OutputProfiles.SonyUpDr150.SonyUpDr150;

namespace ValnoRa.DiLand.OutputProfiles.SonyUpDr150 {
    public interface ISonyUpDrApi {
        uint GetConnectionInfo(IntPtr pOutputPoint);
        uint PrintData(IntPtr pOutputPoint, ref PRNCTRLINFO pPrnCtrlInfo, IntPtr pImageData, IntPtr hWnd);

        /// <summary>
        /// These calls are separate steps, and the interface itself sets no order between them.
        /// </summary>
        uint InitializePrinter(IntPtr pOutputPoint, ref PRNCTRLINFO pPrnCtrlInfo);
        uint SetPrintData(IntPtr pOutputPoint, IntPtr pPrintData, uint dwDataSize);
        uint StopPrint(IntPtr pOutputPoint);
        uint Print(IntPtr pOutputPoint);

        uint ColorAdjust(IntPtr pOutputPoint, ref COLORADJUST pColorAdjust, IntPtr pvDst, IntPtr pvSrc, ushort wFormat, ushort wWidth, ushort wHeight);
        uint ColorSense(IntPtr pOutputPoint, ref COLORADJUST pColorAdjust);
        uint SetQuantity(IntPtr pOutputPoint, byte bPrintQuantity);
        /// <summary>
        /// The printing number comes back through the out parameter, apart from the uint status.
        /// </summary>
        uint GetPrintingNumber(IntPtr pOutputPoint, out ushort pwPrintingNumber);

        uint ReservePrinter(IntPtr pOutputPoint);
        uint ReleasePrinter(IntPtr pOutputPoint);
        uint CheckStatus(IntPtr pOutputPoint, ref PRINTERSTATUS pPrinterStatus);

        uint LutGet(IntPtr pOutputPoint, ref LUTDATA pLutData);
        uint LutSend(IntPtr pOutputPoint, ref LUTDATA pLutData);
    }
}
