using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Epson_A
{
    /// <summary>
    /// Binds the shared NativeMethods contract to the D800 SDK library, PSM_SDK.dll, with the same
    /// Cdecl entry points as the D500 and D1000 libraries.
    /// </summary>
    class SLD800NativeMethods : NativeMethods
    {
        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_InitInstanceEx(ref PSM_SDKINSTANCEINFO in_pSDKInstanceInfo);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_ExitInstance();

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_PreparePrint(int in_PrinterHandle);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_InitializePrinter(int in_PrinterHandle, int in_InitializeFlag);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_BeginJob(int in_PrinterHandle, IntPtr in_pDevmode, ref UInt32 out_pJobID, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYPRINTCOMPLETION_EX in_NotifyPrintCompletionEx, IntPtr in_pPrintDC, IntPtr in_pExReserve);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int PSM_PrintRequest(int in_PrinterHandle, UInt32 in_nJobID, int in_eImageType, [MarshalAs(UnmanagedType.LPWStr)] string in_pImage, PSMRect in_pstDrawRect, int in_nCopies, ref UInt32 out_pPrintID, IntPtr in_pDevmode, bool in_bDisablePrintDraw, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_OPTIONAL_PRINT_DRAW in_pCallbackOptionalPrintDraw, IntPtr in_pOptional);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_EndJob(int in_PrinterHandle, UInt32 in_nJobID);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_CancelJobEx(int in_PrinterHandle, UInt32 in_nJobID, int in_nProcessType, IntPtr in_pExReserve);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_OpenPrinter([MarshalAs(UnmanagedType.LPWStr)] string in_PrinterName, ref int out_PrinterHandle, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYEVENT in_NotifyEvent, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYPRINTCOMPLETION in_NotifyPrintCompletion, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYMAINTENANCECOMPLETION in_NotifyMaintenanceCompletion, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYINITIALIZECOMPLETION in_NotifyInitializeCompletion);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_ClosePrinter(int in_PrinterHandle);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterStatus(int in_PrinterHandle, ref PSM_PRINTERSTATUS out_PrinterStatus);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_ResetEvent(int in_PrinterHandle, int in_EventCode);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrintingInformation(int in_PrinterHandle, [Out] PSM_PRINTING_INFO out_pPrintingInfo);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetSDKVersion([MarshalAs(UnmanagedType.LPWStr)] StringBuilder out_SDKVersion);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_EnumRegisteredPrinters(IntPtr out_pstRegisteredPrinter, UInt32 in_cbBuf, ref UInt32 out_pcbNeeded);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_PAPER out_Parameter);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_PRINTER out_Parameter);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_INKCARTRIDGE out_Parameter);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_TOTALNUMBERPRINT out_Parameter);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_MAINTENANCETANK out_Parameter);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_FIRMWAREVESION out_Parameter);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_PACK1 out_Parameter);

        [DllImport("PSM_SDK.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformationEx(int in_PrinterHandle, int in_PrinterInfoID, IntPtr out_Parameter, UInt32 in_cbBuf, ref UInt32 out_pcbNeeded);

        public override int InitInstance()
        {
            // Same start-up as the D500 and D1000 libraries: the Ex entry point with the SDK
            // version string and no function bits.
            PSM_SDKINSTANCEINFO pstInfo = new PSM_SDKINSTANCEINFO();
            pstInfo.SDKVersion = "2.0.6.0";
            pstInfo.FunctionBit = 0;
            return PSM_InitInstanceEx(ref pstInfo);
        }

        public override int ExitInstance() { return PSM_ExitInstance(); }

        public override int PreparePrint(int in_PrinterHandle) { return PSM_PreparePrint(in_PrinterHandle); }

        public override int InitializePrinter(int in_PrinterHandle, int in_InitializeFlag) { return PSM_InitializePrinter(in_PrinterHandle, in_InitializeFlag); }

        public override int BeginJob(int in_PrinterHandle, IntPtr in_pDevmode, ref UInt32 out_pJobID, PSM_NOTIFYPRINTCOMPLETION_EX in_NotifyPrintCompletionEx, IntPtr in_pPrintDC, IntPtr in_pExReserve)
        {
            return PSM_BeginJob(in_PrinterHandle, in_pDevmode, ref out_pJobID, in_NotifyPrintCompletionEx, in_pPrintDC, in_pExReserve);
        }

        public override int PrintRequest(int in_PrinterHandle, UInt32 in_nJobID, int in_eImageType, string in_pImage, PSMRect in_pstDrawRect, int in_nCopies, ref UInt32 out_pPrintID, IntPtr in_pDevmode, bool in_bDisablePrintDraw, PSM_OPTIONAL_PRINT_DRAW in_pCallbackOptionalPrintDraw, IntPtr in_pOptional)
        {
            return PSM_PrintRequest(in_PrinterHandle, in_nJobID, in_eImageType, in_pImage, in_pstDrawRect, in_nCopies, ref out_pPrintID, in_pDevmode, in_bDisablePrintDraw, in_pCallbackOptionalPrintDraw, in_pOptional);
        }

        public override int EndJob(int in_PrinterHandle, UInt32 in_nJobID) { return PSM_EndJob(in_PrinterHandle, in_nJobID); }

        public override int CancelJob(int in_PrinterHandle, UInt32 in_nJobID) { return PSM_CancelJobEx(in_PrinterHandle, in_nJobID, 0, IntPtr.Zero); }

        public override int OpenPrinter(string in_PrinterName, ref int out_PrinterHandle, PSM_NOTIFYEVENT in_NotifyEvent, PSM_NOTIFYPRINTCOMPLETION in_NotifyPrintCompletion, PSM_NOTIFYMAINTENANCECOMPLETION in_NotifyMaintenanceCompletion, PSM_NOTIFYINITIALIZECOMPLETION in_NotifyInitializeCompletion)
        {
            return PSM_OpenPrinter(in_PrinterName, ref out_PrinterHandle, in_NotifyEvent, in_NotifyPrintCompletion, in_NotifyMaintenanceCompletion, in_NotifyInitializeCompletion);
        }

        public override int ClosePrinter(int in_PrinterHandle) { return PSM_ClosePrinter(in_PrinterHandle); }

        public override int GetPrinterStatus(int in_PrinterHandle, ref PSM_STATUS out_PrinterStatus)
        {
            // As in the D500 binding, only the Status member of the SDK's structure is handed back.
            PSM_PRINTERSTATUS retVal = new PSM_PRINTERSTATUS();
            int returnCode = PSM_GetPrinterStatus(in_PrinterHandle, ref retVal);
            out_PrinterStatus = retVal.Status;
            return returnCode;
        }

        public override int ResetEvent(int in_PrinterHandle, int in_EventCode) { return PSM_ResetEvent(in_PrinterHandle, in_EventCode); }

        public override int GetPrintingInformation(int in_PrinterHandle, PSM_PRINTING_INFO out_pPrintingInfo) { return PSM_GetPrintingInformation(in_PrinterHandle, out_pPrintingInfo); }

        public override int GetSDKVersion(StringBuilder out_SDKVersion) { return PSM_GetSDKVersion(out_SDKVersion); }

        public override int EnumRegisteredPrinters(IntPtr out_pstRegisteredPrinter, UInt32 in_cbBuf, ref UInt32 out_pcbNeeded)
        {
            return PSM_EnumRegisteredPrinters(out_pstRegisteredPrinter, in_cbBuf, ref out_pcbNeeded);
        }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_PAPER out_Parameter) { return PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter); }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_PRINTER out_Parameter) { return PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter); }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_INKCARTRIDGE out_Parameter) { return PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter); }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_TOTALNUMBERPRINT out_Parameter) { return PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter); }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_MAINTENANCETANK out_Parameter) { return PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter); }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_FIRMWAREVESION out_Parameter) { return PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter); }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_PACK1 out_Parameter) { return PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter); }

        public override int GetPrinterInformationEx(int in_PrinterHandle, int in_PrinterInfoID, IntPtr out_Parameter, UInt32 in_cbBuf, ref UInt32 out_pcbNeeded)
        {
            return PSM_GetPrinterInformationEx(in_PrinterHandle, in_PrinterInfoID, out_Parameter, in_cbBuf, ref out_pcbNeeded);
        }
    }
}
