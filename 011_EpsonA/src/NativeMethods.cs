/*
 * Declares the contract for calling the native print SDK: one abstract int-returning method per
 * native operation. A driver can work with any library binding by holding a subclass instance. The
 * int result is the native status code, and PSMERROR supplies the value used by the one default
 * implementation. The MarshalAs and [Out] attributes on these abstract parameters are metadata
 * only; real marshaling comes from the DllImport declarations that subclasses forward to.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
namespace Epson_A
{
    public abstract class NativeMethods
    {
        /// <summary>
        /// Writes to standard output, with DateTime.Now formatted by the current culture's default,
        /// so the timestamp layout varies with machine settings.
        /// </summary>
        protected void LOG(string message)
        {
            Console.WriteLine("[" + DateTime.Now + "] " + message);
        }
        public abstract int InitInstance();
        public abstract int ExitInstance();
        public abstract int PreparePrint(int in_PrinterHandle);
        public abstract int InitializePrinter(int in_PrinterHandle, int in_InitializeFlag);
        /// <summary>
        /// The ref job id lets an implementation write the new id into the caller's variable. That
        /// id is later passed to PrintRequest, EndJob or CancelJob as in_nJobID.
        /// </summary>
        public abstract int BeginJob(
        int in_PrinterHandle,
        IntPtr in_pDevmode,
        ref uint out_pJobID,
        [MarshalAs(UnmanagedType.FunctionPtr)]
        PSM_NOTIFYPRINTCOMPLETION_EX in_NotifyPrintCompletionEx,
            IntPtr in_pPrintDC,
            IntPtr in_pExReserve);

        public abstract int PrintRequest(
            int in_PrinterHandle,
            uint in_nJobID,
            int in_eImageType,
        string in_pImage,
            PSMRect in_pstDrawRect,
            int in_nCopies,
            ref uint out_pPrintID,
            IntPtr in_pDevmode,
            bool in_bDisablePrintDraw,
        [MarshalAs(UnmanagedType.FunctionPtr)]
        PSM_OPTIONAL_PRINT_DRAW in_pCallbackOptionalPrintDraw,
            IntPtr in_pOptional);

        public abstract int EndJob(int in_PrinterHandle, uint in_nJobID);
        public abstract int CancelJob(int in_PrinterHandle, uint in_nJobID);
        /// <summary>
        /// Takes four callback delegates at once. An implementation that marshals them to native
        /// code needs the caller to keep each delegate referenced while it may be called.
        /// </summary>
        public abstract int OpenPrinter(
        [MarshalAs(UnmanagedType.LPWStr)]
        String in_PrinterName,
        ref int out_PrinterHandle,
        [MarshalAs(UnmanagedType.FunctionPtr)]
            PSM_NOTIFYEVENT in_NotifyEvent,
        [MarshalAs(UnmanagedType.FunctionPtr)]
            PSM_NOTIFYPRINTCOMPLETION in_NotifyPrintCompletion,
        [MarshalAs(UnmanagedType.FunctionPtr)]
            PSM_NOTIFYMAINTENANCECOMPLETION in_NotifyMaintenanceCompletion,
        [MarshalAs(UnmanagedType.FunctionPtr)]
            PSM_NOTIFYINITIALIZECOMPLETION in_NotifyInitializeCompletion);
        public abstract int ClosePrinter(int in_PrinterHandle);
        public abstract int GetPrinterStatus(int in_PrinterHandle, ref PSM_STATUS out_PrinterStatus);
        public abstract int ResetEvent(int in_PrinterHandle, int in_EventCode);

        public abstract int GetPrintingInformation(int in_PrinterHandle, [Out] PSM_PRINTING_INFO out_pPrintingInfo);

        public abstract int GetSDKVersion([MarshalAs(UnmanagedType.LPWStr)]
            StringBuilder out_SDKVersion);
        public abstract int EnumRegisteredPrinters(
            IntPtr out_pstRegisteredPrinter,
           UInt32 in_cbBuf,
            ref UInt32 out_pcbNeeded);
        /// <summary>
        /// Seven overloads share this name and differ only in the result type. The caller selects
        /// one by the static type of the object passed, and that object receives the data.
        /// </summary>
        public abstract int GetPrinterInformation(
            int in_PrinterHandle,
            int in_PrinterInfoID,
            [Out]PSM_INFO_PAPER out_Parameter);
        public abstract int GetPrinterInformation(
            int in_PrinterHandle,
            int in_PrinterInfoID,
            [Out]PSM_INFO_PRINTER out_Parameter);
        public abstract int GetPrinterInformation(
            int in_PrinterHandle,
            int in_PrinterInfoID,
            [Out]PSM_INFO_INKCARTRIDGE out_Parameter);
        public abstract int GetPrinterInformation(
            int in_PrinterHandle,
            int in_PrinterInfoID,
            [Out]PSM_INFO_TOTALNUMBERPRINT out_Parameter);
        public abstract int GetPrinterInformation(
            int in_PrinterHandle,
            int in_PrinterInfoID,
            [Out]PSM_INFO_MAINTENANCETANK out_Parameter);
        public abstract int GetPrinterInformation(
            int in_PrinterHandle,
            int in_PrinterInfoID,
            [Out]PSM_INFO_FIRMWAREVESION out_Parameter);
        public abstract int GetPrinterInformation(
            int in_PrinterHandle,
            int in_PrinterInfoID,
            [Out]PSM_INFO_PACK1 out_Parameter);

        /// <summary>
        /// Buffer-size variant that only the newer SDK libraries export; the others keep this
        /// default, which reports that no information was read.
        /// </summary>
        public virtual int GetPrinterInformationEx(
            int in_PrinterHandle,
            int in_PrinterInfoID,
            IntPtr out_Parameter,
            UInt32 in_cbBuf,
            ref UInt32 out_pcbNeeded)
        {
            // Casting the enum to int keeps the same return convention as the abstract methods, so
            // callers test this result like any native status.
            return (int)PSMERROR.PSMERROR_NOTGETINFORMATION;
        }
    }
}
