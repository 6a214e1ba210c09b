/*
 * Binds a native printer SDK library to the driver framework and defines two concrete printer
 * drivers on top of it. SLD500NativeMethods declares the library's entry points with P/Invoke and
 * overrides the NativeMethods base members so that each call forwards to the matching export and
 * hands back the native integer return code unchanged. Each driver class passes its own
 * native-methods object to the shared base driver through its constructor. The drivers then supply
 * the per-model values the base class asks for, such as capability fields, format lists, a minimum
 * height and a paper-types file name.
 */
using ValnoRa.DiLand.Interfaces;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Epson_A
{
    /// <summary>
    /// Each override here is a thin forwarder: it calls one Cdecl export and returns the native
    /// return code without checking or translating it, so error handling is left to whoever calls
    /// through the NativeMethods base type.
    /// </summary>
    internal class SLD500NativeMethods : NativeMethods
    {
        /// <summary>
        /// The only public import; the InitInstance override below goes through this extended entry
        /// point and never through the plain PSM_InitInstance declaration.
        /// </summary>
        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PSM_InitInstanceEx(ref PSM_SDKINSTANCEINFO in_pSDKInstanceInfo);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_BeginJob(int in_PrinterHandle, IntPtr in_pDevmode, ref UInt32 out_pJobID, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYPRINTCOMPLETION_EX in_NotifyPrintCompletionEx, IntPtr in_pPrintDC, IntPtr in_pExReserve);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_CancelJob(int in_PrinterHandle, UInt32 in_nJobID);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_CancelJobEx(int in_PrinterHandle, UInt32 in_nJobID, int in_nProcessType, IntPtr in_pExReserve);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_ClosePrinter(int in_PrinterHandle);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_EndJob(int in_PrinterHandle, UInt32 in_nJobID);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_EnumRegisteredPrinters(IntPtr out_pstRegisteredPrinter, UInt32 in_cbBuf, ref UInt32 out_pcbNeeded);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_ExitInstance();

        /// <summary>
        /// These overloads differ only in the managed type of the output parameter, so the caller
        /// chooses the layout that matches the requested in_PrinterInfoID. The [Out] attribute
        /// marks the data as flowing from native code back into the passed object.
        /// </summary>
        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_PAPER out_Parameter);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_PAPER_2 out_Parameter);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_PRINTER out_Parameter);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_INKCARTRIDGE out_Parameter);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_TOTALNUMBERPRINT out_Parameter);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_MAINTENANCETANK out_Parameter);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_FIRMWAREVESION out_Parameter);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_PACK1 out_Parameter);

        /// <summary>
        /// Takes a raw unmanaged buffer with its size in in_cbBuf and reports a size back through
        /// out_pcbNeeded, so the caller owns allocation and release of that buffer.
        /// </summary>
        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformationEx(int in_PrinterHandle, int in_PrinterInfoID, IntPtr out_Parameter, UInt32 in_cbBuf, ref UInt32 out_pcbNeeded);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterStatus(int in_PrinterHandle, ref PSM_PRINTERSTATUS out_PrinterStatus);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrintingInformation(int in_PrinterHandle, [Out] PSM_PRINTING_INFO out_pPrintingInfo);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetSDKVersion([MarshalAs(UnmanagedType.LPWStr)] StringBuilder out_SDKVersion);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_InitializePrinter(int in_PrinterHandle, int in_InitializeFlag);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_InitInstance();

        /// <summary>
        /// The four callbacks are marshalled as function pointers. Native code can only call them
        /// safely while the delegate objects are still reachable from managed code, so keeping them
        /// alive is the caller's responsibility.
        /// </summary>
        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_OpenPrinter([MarshalAs(UnmanagedType.LPWStr)] string in_PrinterName, ref int out_PrinterHandle, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYEVENT in_NotifyEvent, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYPRINTCOMPLETION in_NotifyPrintCompletion, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYMAINTENANCECOMPLETION in_NotifyMaintenanceCompletion, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYINITIALIZECOMPLETION in_NotifyInitializeCompletion);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_PreparePrint(int in_PrinterHandle);

        /// <summary>
        /// CharSet.Unicode, together with the LPWStr attribute on in_pImage, makes the image string
        /// cross the boundary as a UTF-16 string.
        /// </summary>
        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int PSM_PrintRequest(int in_PrinterHandle, UInt32 in_nJobID, int in_eImageType, [MarshalAs(UnmanagedType.LPWStr)] string in_pImage, PSMRect in_pstDrawRect, int in_nCopies, ref UInt32 out_pPrintID, IntPtr in_pDevmode, bool in_bDisablePrintDraw, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_OPTIONAL_PRINT_DRAW in_pCallbackOptionalPrintDraw, IntPtr in_pOptional);

        [DllImport("PSM_SDK_D500.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_ResetEvent(int in_PrinterHandle, int in_EventCode);

        public override int BeginJob(int in_PrinterHandle, IntPtr in_pDevmode, ref UInt32 out_pJobID, PSM_NOTIFYPRINTCOMPLETION_EX in_NotifyPrintCompletionEx, IntPtr in_pPrintDC, IntPtr in_pExReserve)
        {
            int returnCode = PSM_BeginJob(in_PrinterHandle, in_pDevmode, ref out_pJobID, in_NotifyPrintCompletionEx, in_pPrintDC, in_pExReserve);
            return returnCode;
        }

        /// <summary>
        /// Cancels through the extended export, passing process type 0 and a null reserve pointer,
        /// and never through the plain PSM_CancelJob import.
        /// </summary>
        public override int CancelJob(int in_PrinterHandle, UInt32 in_nJobID)
        {
            int returnCode = PSM_CancelJobEx(in_PrinterHandle, in_nJobID, 0, (IntPtr)0);
            return returnCode;
        }

        public override int ClosePrinter(int in_PrinterHandle)
        {
            int returnCode = PSM_ClosePrinter(in_PrinterHandle);
            return returnCode;
        }

        public override int EndJob(int in_PrinterHandle, UInt32 in_nJobID)
        {
            int returnCode = PSM_EndJob(in_PrinterHandle, in_nJobID);
            return returnCode;
        }

        public override int EnumRegisteredPrinters(IntPtr out_pstRegisteredPrinter, UInt32 in_cbBuf, ref UInt32 out_pcbNeeded)
        {
            int returnCode = PSM_EnumRegisteredPrinters(out_pstRegisteredPrinter, in_cbBuf, ref out_pcbNeeded);
            return returnCode;
        }

        public override int ExitInstance()
        {
            int returnCode = PSM_ExitInstance();
            return returnCode;
        }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_FIRMWAREVESION out_Parameter)
        {
            int returnCode = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);
            return returnCode;
        }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_INKCARTRIDGE out_Parameter)
        {
            int returnCode = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);
            return returnCode;
        }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_MAINTENANCETANK out_Parameter)
        {
            int returnCode = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);
            return returnCode;
        }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_PACK1 out_Parameter)
        {
            int returnCode = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);
            return returnCode;
        }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_PAPER out_Parameter)
        {
            int returnCode = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);
            return returnCode;
        }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_PRINTER out_Parameter)
        {
            int returnCode = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);
            return returnCode;
        }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_TOTALNUMBERPRINT out_Parameter)
        {
            int returnCode = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);
            return returnCode;
        }

        public override int GetPrinterInformationEx(int in_PrinterHandle, int in_PrinterInfoID, IntPtr out_Parameter, UInt32 in_cbBuf, ref UInt32 out_pcbNeeded)
        {
            int returnCode = PSM_GetPrinterInformationEx(in_PrinterHandle, in_PrinterInfoID, out_Parameter, in_cbBuf, ref out_pcbNeeded);
            return returnCode;
        }

        /// <summary>
        /// Status is read through the wrapper structure PSM_PRINTERSTATUS, and only its Status
        /// member is copied into the caller's ref argument. That copy happens whatever code comes
        /// back, so on a failure the caller gets the Status value of a freshly constructed wrapper
        /// and must check the returned code first.
        /// </summary>
        public override int GetPrinterStatus(int in_PrinterHandle, ref PSM_STATUS out_PrinterStatus)
        {
            PSM_PRINTERSTATUS retVal = new PSM_PRINTERSTATUS();
            int returnCode = PSM_GetPrinterStatus(in_PrinterHandle, ref retVal);
            out_PrinterStatus = retVal.Status;
            return returnCode;
        }

        public override int GetPrintingInformation(int in_PrinterHandle, PSM_PRINTING_INFO out_pPrintingInfo)
        {
            int returnCode = PSM_GetPrintingInformation(in_PrinterHandle, out_pPrintingInfo);
            return returnCode;
        }

        public override int GetSDKVersion(StringBuilder out_SDKVersion)
        {
            int returnCode = PSM_GetSDKVersion(out_SDKVersion);
            return returnCode;
        }

        public override int InitializePrinter(int in_PrinterHandle, int in_InitializeFlag)
        {
            int returnCode = PSM_InitializePrinter(in_PrinterHandle, in_InitializeFlag);
            return returnCode;
        }

        /// <summary>
        /// Fills the instance-info structure with a fixed SDK version string and a FunctionBit of
        /// zero, then calls the extended initializer by reference.
        /// </summary>
        public override int InitInstance()
        {
            PSM_SDKINSTANCEINFO pstInfo = new PSM_SDKINSTANCEINFO();

            pstInfo.SDKVersion = "2.0.6.0";
            pstInfo.FunctionBit = 0x00000000;

            int returnCode = PSM_InitInstanceEx(ref pstInfo);
            return returnCode;
        }

        public override int OpenPrinter(string in_PrinterName, ref int out_PrinterHandle, PSM_NOTIFYEVENT in_NotifyEvent, PSM_NOTIFYPRINTCOMPLETION in_NotifyPrintCompletion, PSM_NOTIFYMAINTENANCECOMPLETION in_NotifyMaintenanceCompletion, PSM_NOTIFYINITIALIZECOMPLETION in_NotifyInitializeCompletion)
        {
            int returnCode = PSM_OpenPrinter(in_PrinterName, ref out_PrinterHandle, in_NotifyEvent, in_NotifyPrintCompletion, in_NotifyMaintenanceCompletion, in_NotifyInitializeCompletion);
            return returnCode;
        }

        public override int PreparePrint(int in_PrinterHandle)
        {
            int returnCode = PSM_PreparePrint(in_PrinterHandle);
            return returnCode;
        }

        public override int PrintRequest(int in_PrinterHandle, UInt32 in_nJobID, int in_eImageType, [MarshalAs(UnmanagedType.LPWStr)] string in_pImage, PSMRect in_pstDrawRect, int in_nCopies, ref UInt32 out_pPrintID, IntPtr in_pDevmode, bool in_bDisablePrintDraw, PSM_OPTIONAL_PRINT_DRAW in_pCallbackOptionalPrintDraw, IntPtr in_pOptional)
        {
            int returnCode = PSM_PrintRequest(in_PrinterHandle, in_nJobID, in_eImageType, in_pImage, in_pstDrawRect, in_nCopies, ref out_pPrintID, in_pDevmode, in_bDisablePrintDraw, in_pCallbackOptionalPrintDraw, in_pOptional);
            return returnCode;
        }

        public override int ResetEvent(int in_PrinterHandle, int in_EventCode)
        {
            int returnCode = PSM_ResetEvent(in_PrinterHandle, in_EventCode);
            return returnCode;
        }
    }

    /// <summary>
    /// Holds no state of its own: the constructor injects an SLD500NativeMethods instance into the
    /// base driver, and every other member only returns a constant or a fixed list for this model.
    /// </summary>
    public class SLD500PrinterDriver : EpsonAPrinterDriver
    {
        #region Constructors

        public SLD500PrinterDriver()
            : base(new SLD500NativeMethods())
        {
        }

        #endregion Constructors


        /// <summary>
        /// Builds one string in which '+' joins the first three names and ',' separates the groups.
        /// The full result is
        /// "SupportsGlossy+SupportsMatte+SupportsLuster,SupportsCardStock,DisableICMMethod".
        /// </summary>
        public override string GetFields()
        {
            string Fields = "SupportsGlossy+SupportsMatte+SupportsLuster";
            Fields = Fields + ",SupportsCardStock,DisableICMMethod";
            return Fields;
        }

        /// <summary>
        /// Always returns a new empty list, whatever paperType, paperRemaining and paperWidth hold.
        /// </summary>
        public override List<PrinterDriverFormat> GetFormats(int paperType, int paperRemaining, int paperWidth)
        {
            return new List<PrinterDriverFormat>();
        }

        /// <summary>
        /// Starts with two single-photo formats and then appends a duplex copy of each. The duplex
        /// copy adds " Duplex" to the id and doubles PhotosPerPage, keeping width, height and paper
        /// size. This gives four entries in order, for example "9x13 (S)" with 1 photo, "10x15 (S)"
        /// with 1, "9x13 (S) Duplex" with 2 and "10x15 (S) Duplex" with 2.
        /// </summary>
        protected override List<FormatDetails> GetAsfFormatDetails()
        {
            List<FormatDetails> formats = new List<FormatDetails>();
            formats.Add(new FormatDetails("9x13 (S)", 1, 890, 1270, 281));
            formats.Add(new FormatDetails("10x15 (S)", 1, 1016, 1524, 269));

            // ASF formats dupe
            foreach (FormatDetails format in formats.ToList())
            {
                // The loop walks the snapshot made by ToList(). Enumerating formats itself while
                // adding to it would throw InvalidOperationException, and the snapshot also stops
                // duplex entries from being duplicated again.
                formats.Add(new FormatDetails(format.FormatId + " Duplex", format.PhotosPerPage * 2, format.Width, format.Height, format.PaperSize));
            }

            return formats;
        }


        /// <summary>
        /// Fixed minimum height of 50 mm for this model, returned to the base driver.
        /// </summary>
        protected override int GetMinHeightInMm()
        {
            return 50;
        }

        /// <summary>
        /// Names the paper-types file for this model. The name is returned as given, so any lookup
        /// or path resolution is up to the base driver.
        /// </summary>
        protected override string GetPaperTypesFileName()
        {
            return "Epson_D500.xml";
        }

        /// <summary>
        /// Returns zero for this model; the value is passed to the base driver unchanged.
        /// </summary>
        protected override int GetPixelToTenthsOfMmSafeValue()
        {
            return 0;
        }
    }

    /// <summary>
    /// Shares the shape of SLD500PrinterDriver but injects SLD800NativeMethods. It does not
    /// override GetFormats or GetAsfFormatDetails, so the base driver's versions apply to this
    /// model.
    /// </summary>
    public class SLD800PrinterDriver : EpsonAPrinterDriver
    {
        #region Constructors

        public SLD800PrinterDriver()
            : base(new SLD800NativeMethods())
        {
        }

        #endregion Constructors


        /// <summary>
        /// Differs from the SLD500 string only in the second group, which lists SupportsArtMatte
        /// instead of SupportsCardStock. The result is
        /// "SupportsGlossy+SupportsMatte+SupportsLuster,SupportsArtMatte,DisableICMMethod".
        /// </summary>
        public override string GetFields()
        {
            string Fields = "SupportsGlossy+SupportsMatte+SupportsLuster";
            Fields = Fields + ",SupportsArtMatte,DisableICMMethod";
            return Fields;
        }


        protected override int GetMinHeightInMm()
        {
            return 50;
        }

        /// <summary>
        /// Returns the file name for this model, so the two drivers load separate paper-type lists.
        /// </summary>
        protected override string GetPaperTypesFileName()
        {
            return "Epson_D800.xml";
        }

        /// <summary>
        /// Returns zero, the same value as the SLD500 driver.
        /// </summary>
        protected override int GetPixelToTenthsOfMmSafeValue()
        {
            return 0;
        }
    }
}
