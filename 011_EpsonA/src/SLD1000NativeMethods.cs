/*
 * Binds the native PSM_SDK_D1000.dll printer SDK through P/Invoke with the cdecl calling
 * convention, and exposes it through overrides of the NativeMethods base, so callers can work
 * against the base type. Almost every override forwards its arguments unchanged to the matching
 * private extern and returns the native int result without checking or translating it. Three
 * overrides do more. InitInstance builds an instance-info struct for the Ex entry point. CancelJob
 * goes through PSM_CancelJobEx with fixed extra arguments. GetPrinterStatus unwraps a single
 * member from the native status struct.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Epson_A
{
    class SLD1000NativeMethods : NativeMethods
    {
        /// <summary>
        /// Public, unlike the other externs. It takes the instance-info struct by reference, so
        /// native code reads the struct and may write back into the caller's copy.
        /// </summary>
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PSM_InitInstanceEx(
                                  ref PSM_SDKINSTANCEINFO in_pSDKInstanceInfo);
        /// <summary>
        /// The completion callback is marshalled as a raw function pointer. If the native side
        /// keeps that pointer for a later notification, the caller must keep the delegate
        /// referenced until then, or the garbage collector may reclaim it. The job ID is returned
        /// through the ref parameter.
        /// </summary>
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_BeginJob(
                            int in_PrinterHandle,
                            IntPtr in_pDevmode,
                            ref UInt32 out_pJobID,
                            [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYPRINTCOMPLETION_EX in_NotifyPrintCompletionEx,
                            IntPtr in_pPrintDC,
                            IntPtr in_pExReserve);
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_CancelJob(
    int in_PrinterHandle,
    UInt32 in_nJobID);
        /// <summary>
        /// The extended cancel entry point. It takes an extra process type and a reserved pointer;
        /// the CancelJob override below supplies both.
        /// </summary>
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_CancelJobEx(int in_PrinterHandle, UInt32 in_nJobID, Int32 in_nProcessType, IntPtr in_pExReserve);
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_ClosePrinter(int in_PrinterHandle);
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_EndJob(
                            int in_PrinterHandle,
                            UInt32 in_nJobID);
        /// <summary>
        /// The caller allocates the buffer and passes its size in bytes as in_cbBuf. The native
        /// side reports a byte count through out_pcbNeeded, which lets a caller size the buffer.
        /// </summary>
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_EnumRegisteredPrinters(
                            IntPtr out_pstRegisteredPrinter,
                            UInt32 in_cbBuf,
                            ref UInt32 out_pcbNeeded);
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_ExitInstance();
        /// <summary>
        /// One extern per destination type, all bound to the same native entry point. C# overload
        /// resolution picks the declaration from the static type of the argument. The info ID
        /// passed alongside must describe data laid out like that type.
        /// </summary>
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(
                            int in_PrinterHandle,
                            Int32 in_PrinterInfoID,
                            [Out] PSM_INFO_PAPER out_Parameter);
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(
                            int in_PrinterHandle,
                            Int32 in_PrinterInfoID,
                            [Out] PSM_INFO_PAPER_2 out_Parameter);
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(
                            int in_PrinterHandle,
                            Int32 in_PrinterInfoID,
                            [Out] PSM_INFO_PRINTER out_Parameter);
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(
                            int in_PrinterHandle,
                            Int32 in_PrinterInfoID,
                            [Out] PSM_INFO_INKCARTRIDGE out_Parameter);
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(
                            int in_PrinterHandle,
                            Int32 in_PrinterInfoID,
                            [Out] PSM_INFO_TOTALNUMBERPRINT out_Parameter);
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(
                            int in_PrinterHandle,
                            Int32 in_PrinterInfoID,
                            [Out] PSM_INFO_MAINTENANCETANK out_Parameter);
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(
                            int in_PrinterHandle,
                            Int32 in_PrinterInfoID,
                            [Out] PSM_INFO_FIRMWAREVESION out_Parameter);
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(
                            int in_PrinterHandle,
                            Int32 in_PrinterInfoID,
                            [Out] PSM_INFO_PACK1 out_Parameter);
        /// <summary>
        /// Untyped variant of GetPrinterInformation. The result goes into a caller-owned raw buffer
        /// of in_cbBuf bytes, and a needed byte count comes back through out_pcbNeeded.
        /// </summary>
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformationEx(
                            int in_PrinterHandle,
                            Int32 in_PrinterInfoID,
                            IntPtr out_Parameter,
                            UInt32 in_cbBuf,
                            ref UInt32 out_pcbNeeded);
        /// <summary>
        /// The status struct is passed by reference so native code fills the caller's instance in
        /// place.
        /// </summary>
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterStatus(
                            int in_PrinterHandle,
                            ref PSM_PRINTERSTATUS out_PrinterStatus);
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrintingInformation(
                            int in_PrinterHandle,
                            [Out] PSM_PRINTING_INFO out_pPrintingInfo);
        /// <summary>
        /// The StringBuilder is marshalled as a UTF-16 buffer whose size comes from its capacity,
        /// so the caller must give it room for the version text.
        /// </summary>
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetSDKVersion([MarshalAs(UnmanagedType.LPWStr)] StringBuilder out_SDKVersion);
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_InitializePrinter(
                            int in_PrinterHandle,
                            Int32 in_InitializeFlag);
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_InitInstance();
        /// <summary>
        /// The printer name goes out as a UTF-16 string and the handle comes back through the ref
        /// int. All four notification delegates become raw function pointers, so the same lifetime
        /// rule as for BeginJob applies to each of them.
        /// </summary>
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_OpenPrinter(
                            [MarshalAs(UnmanagedType.LPWStr)] string in_PrinterName,
                            ref int out_PrinterHandle,
                            [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYEVENT in_NotifyEvent,
                            [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYPRINTCOMPLETION in_NotifyPrintCompletion,
                            [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYMAINTENANCECOMPLETION in_NotifyMaintenanceCompletion,
                            [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYINITIALIZECOMPLETION in_NotifyInitializeCompletion);
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_PreparePrint(int in_PrinterHandle);
        /// <summary>
        /// The image path goes out as UTF-16, and the rectangle is passed by value. With default
        /// marshalling the bool is sent as a 4-byte Win32 BOOL. The print ID is returned through
        /// the ref parameter.
        /// </summary>
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int PSM_PrintRequest(
                            int in_PrinterHandle,
                            UInt32 in_nJobID,
                            int in_eImageType,
                            [MarshalAs(UnmanagedType.LPWStr)] string in_pImage,
                            PSMRect in_pstDrawRect,
                            int in_nCopies,
                            ref UInt32 out_pPrintID,
                            IntPtr in_pDevmode,
                            bool in_bDisablePrintDraw,
                            [MarshalAs(UnmanagedType.FunctionPtr)] PSM_OPTIONAL_PRINT_DRAW in_pCallbackOptionalPrintDraw,
                            IntPtr in_pOptional);
        [DllImport("PSM_SDK_D1000.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_ResetEvent(
                            int in_PrinterHandle,
                            int in_EventCode);
        /// <summary>
        /// Pure pass-through. The job ID written by native code reaches the caller through the ref
        /// parameter.
        /// </summary>
        public override int BeginJob(
                            int in_PrinterHandle,
                            IntPtr in_pDevmode,
                            ref UInt32 out_pJobID,
                            [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYPRINTCOMPLETION_EX in_NotifyPrintCompletionEx,
                            IntPtr in_pPrintDC,
                            IntPtr in_pExReserve)
        {
	        int result = PSM_BeginJob(in_PrinterHandle, in_pDevmode, ref out_pJobID, in_NotifyPrintCompletionEx, in_pPrintDC, in_pExReserve);
	        return result;
        }
        public override int CancelJob(
            int in_PrinterHandle,
            UInt32 in_nJobID)
        {
            // Routes through the extended cancel call, passing 0 as the process type and a null
            // reserved pointer. The result of PSM_CancelJobEx is returned as is.
            int result = PSM_CancelJobEx(in_PrinterHandle, in_nJobID, 0, IntPtr.Zero);
            return result;
        }
        public override int ClosePrinter(
            int in_PrinterHandle)
        {
	        int result = PSM_ClosePrinter(in_PrinterHandle);
	        return result;
        }
        public override int EndJob(
                            int in_PrinterHandle,
                            UInt32 in_nJobID)
        {
	        int result = PSM_EndJob(in_PrinterHandle, in_nJobID);
	        return result;
        }
        public override int EnumRegisteredPrinters(
                            IntPtr out_pstRegisteredPrinter,
                            UInt32 in_cbBuf,
                            ref UInt32 out_pcbNeeded)
        {
	        // Passes the caller's buffer and counter straight through. Any size negotiation is
	        // left to the caller.
	        int result = PSM_EnumRegisteredPrinters(out_pstRegisteredPrinter, in_cbBuf, ref out_pcbNeeded);
	        return result;
        }
        public override int ExitInstance()
        {
	        int result = PSM_ExitInstance();
	        return result;
        }
        /// <summary>
        /// This and the following GetPrinterInformation overrides each call the extern overload
        /// with the same argument type. They are one-to-one adapters from the base class's virtual
        /// overloads.
        /// </summary>
        public override int GetPrinterInformation(
                            int in_PrinterHandle,
                            Int32 in_PrinterInfoID,
                            PSM_INFO_FIRMWAREVESION out_Parameter)
        {
	        int result = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);
	        return result;
        }
        public override int GetPrinterInformation(
                            int in_PrinterHandle,
                            Int32 in_PrinterInfoID,
                            PSM_INFO_INKCARTRIDGE out_Parameter)
        {
	        int result = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);
	        return result;
        }
        public override int GetPrinterInformation(
                            int in_PrinterHandle,
                            Int32 in_PrinterInfoID,
                            PSM_INFO_MAINTENANCETANK out_Parameter)
        {
	        int result = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);
	        return result;
        }
        public override int GetPrinterInformation(
                            int in_PrinterHandle,
                            Int32 in_PrinterInfoID,
                            PSM_INFO_PACK1 out_Parameter)
        {
	        int result = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);
	        return result;
        }
        public override int GetPrinterInformation(
                            int in_PrinterHandle,
                            Int32 in_PrinterInfoID,
                            PSM_INFO_PAPER out_Parameter)
        {
	        int result = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);
	        return result;
        }
        public override int GetPrinterInformation(
                            int in_PrinterHandle,
                            Int32 in_PrinterInfoID,
                            PSM_INFO_PRINTER out_Parameter)
        {
	        int result = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);
	        return result;
        }
        public override int GetPrinterInformation(
                            int in_PrinterHandle,
                            Int32 in_PrinterInfoID,
                            PSM_INFO_TOTALNUMBERPRINT out_Parameter)
        {
	        int result = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);
	        return result;
        }
        public override int GetPrinterInformationEx(
                            int in_PrinterHandle,
                            Int32 in_PrinterInfoID,
                            IntPtr out_Parameter,
                            UInt32 in_cbBuf,
                            ref UInt32 out_pcbNeeded)
        {
	        // Forwards the raw buffer, its size and the needed-bytes counter unchanged.
	        int result = PSM_GetPrinterInformationEx(in_PrinterHandle, in_PrinterInfoID, out_Parameter, in_cbBuf, ref out_pcbNeeded);
	        return result;
        }
        public override int GetPrinterStatus(
                            int in_PrinterHandle,
                            ref PSM_STATUS out_PrinterStatus)
        {
	        // The native call fills a full PSM_PRINTERSTATUS, but the base signature only carries
	        // PSM_STATUS. A fresh struct is created here so the caller's value is never handed to
	        // native code.
	        PSM_PRINTERSTATUS status = new PSM_PRINTERSTATUS();
	        int result = PSM_GetPrinterStatus(in_PrinterHandle, ref status);
	        // Only the Status member is copied out; every other field of the native struct is
	        // discarded. The assignment happens whatever the result code is. On failure the caller
	        // therefore gets whatever native code left in the struct, or the default of a new
	        // struct if nothing was written.
	        out_PrinterStatus = status.Status;
	        return result;
        }
        public override int GetPrintingInformation(
                            int in_PrinterHandle,
                            [Out] PSM_PRINTING_INFO out_pPrintingInfo)
        {
	        // The destination object is handed straight to the extern, which carries the [Out]
	        // attribute for copying results back.
	        int result = PSM_GetPrintingInformation(in_PrinterHandle, out_pPrintingInfo);
	        return result;
        }
        public override int GetSDKVersion([MarshalAs(UnmanagedType.LPWStr)] StringBuilder out_SDKVersion)
        {
	        // The caller's StringBuilder is filled directly; its capacity bounds how much can be
	        // written.
	        int result = PSM_GetSDKVersion(out_SDKVersion);
	        return result;
        }

        public override int InitializePrinter(
                            int in_PrinterHandle,
                            int in_InitializeFlag)
        {
	        // The initialize flag is forwarded untouched; its meaning is defined by the native
	        // SDK.
	        int result = PSM_InitializePrinter(in_PrinterHandle, in_InitializeFlag);
	        return result;
        }
        public override int InitInstance()
        {
	        // Initialization goes through PSM_InitInstanceEx with an explicitly built
	        // instance-info struct. The struct is local, so anything native code writes back into
	        // it is dropped once the method returns.
	        PSM_SDKINSTANCEINFO instanceInfo = new PSM_SDKINSTANCEINFO();
	        // A fixed SDK version string is declared to the native instance.
	        instanceInfo.SDKVersion = "2.0.6.0";
	        // The function bits are sent as zero.
	        instanceInfo.FunctionBit = 0;
	        int result = PSM_InitInstanceEx(ref instanceInfo);
	        return result;
        }
        public override int OpenPrinter(
                            [MarshalAs(UnmanagedType.LPWStr)] string in_PrinterName,
                            ref int out_PrinterHandle,
                            PSM_NOTIFYEVENT in_NotifyEvent,
                            PSM_NOTIFYPRINTCOMPLETION in_NotifyPrintCompletion,
                            PSM_NOTIFYMAINTENANCECOMPLETION in_NotifyMaintenanceCompletion,
                            PSM_NOTIFYINITIALIZECOMPLETION in_NotifyInitializeCompletion)
        {
	        // The handle reaches the caller only through the ref parameter. The four callbacks are
	        // passed in the order the extern declares them.
	        int result = PSM_OpenPrinter(in_PrinterName, ref out_PrinterHandle, in_NotifyEvent,
		        in_NotifyPrintCompletion, in_NotifyMaintenanceCompletion, in_NotifyInitializeCompletion);
	        return result;
        }
        public override int PreparePrint(
                            int in_PrinterHandle)
        {
	        int result = PSM_PreparePrint(in_PrinterHandle);
	        return result;
        }
        public override int PrintRequest(
                            int in_PrinterHandle,
                            UInt32 in_nJobID,
                            int in_eImageType,
                            [MarshalAs(UnmanagedType.LPWStr)] string in_pImage,
                            PSMRect in_pstDrawRect,
                            int in_nCopies,
                            ref UInt32 out_pPrintID,
                            IntPtr in_pDevmode,
                            bool in_bDisablePrintDraw,
                            PSM_OPTIONAL_PRINT_DRAW in_pCallbackOptionalPrintDraw,
                            IntPtr in_pOptional)
        {
	        // Every argument is forwarded in declared order, including the raw devmode and
	        // optional pointers.
	        int result = PSM_PrintRequest(in_PrinterHandle, in_nJobID, in_eImageType, in_pImage, in_pstDrawRect, in_nCopies,
		        ref out_pPrintID, in_pDevmode, in_bDisablePrintDraw, in_pCallbackOptionalPrintDraw, in_pOptional);
	        return result;
        }

        public override int ResetEvent(
                            int in_PrinterHandle,
                            int in_EventCode)
        {
	        // The event code is forwarded as an int; which codes are valid is up to the native
	        // SDK.
	        int result = PSM_ResetEvent(in_PrinterHandle, in_EventCode);
	        return result;
        }
    }
}
