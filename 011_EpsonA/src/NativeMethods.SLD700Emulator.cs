/*
 * Binds each abstract operation of NativeMethods to an export of PSM_SDKLib_Emu.dll through
 * P/Invoke. Each override passes its arguments unchanged to the matching PSM_ function and returns
 * that function's int status without checking, translating or throwing. All imports used by the
 * overrides are Cdecl, so each declaration must match the native signature exactly, or arguments
 * are misread and the stack is left unbalanced. Handles and job ids come back through ref
 * parameters, callbacks go down as function pointers, and query results come back through [Out]
 * objects or caller-supplied buffers. GetPrinterInformationEx is not overridden, so it keeps the
 * base default.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Epson_A
{
    /// <summary>
    /// Has no fields, so it keeps no handle, job id or delegate between calls; the caller carries
    /// that state. SLD700EmulatorPrinterDriver creates an instance and hands it to its base
    /// constructor.
    /// </summary>
    class SLD700EmulatorNativeMethods: NativeMethods
    {
        #region Printami
        [DllImport("Epson_A_Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int Printami();
        #endregion

        #region InitInstance
        /// <summary>
        /// No EntryPoint is given, so the method name itself must match the exported symbol.
        /// </summary>
        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_InitInstance();

        /// <summary>
        /// Unlike the printer calls, this takes no handle. The returned code is the only failure
        /// signal and must be compared with PSMERROR values by the caller.
        /// </summary>
        public override int InitInstance()
        {
            int error = PSM_InitInstance();

            return error;
        }
        #endregion

        #region ExitInstance
        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_ExitInstance();

        /// <summary>
        /// Like every wrapper here, it changes no managed state and only relays the native code.
        /// </summary>
        public override int ExitInstance()
        {

            int error = PSM_ExitInstance();

            return error;
        }

        #endregion

        #region PreparePrint
        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_PreparePrint(int in_PrinterHandle);

        /// <summary>
        /// Acts on the handle that OpenPrinter wrote into the caller's variable.
        /// </summary>
        public override int PreparePrint(int in_PrinterHandle)
        {
            int error = PSM_PreparePrint(in_PrinterHandle);

            return error;
        }
        #endregion
        #region InitializePrinter
        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_InitializePrinter(int in_PrinterHandle, int in_InitializeFlag);

        /// <summary>
        /// in_InitializeFlag passes through as a plain int; nothing on the managed side checks its
        /// range.
        /// </summary>
        public override int InitializePrinter(int in_PrinterHandle, int in_InitializeFlag)
        {
            int error = PSM_InitializePrinter(in_PrinterHandle, in_InitializeFlag);

            return error;
        }
        #endregion
        #region BeginJob
        /// <summary>
        /// The delegate is turned into a native function pointer, and the marshaler does not keep
        /// it alive. The caller must hold a reference to it for as long as the native side may
        /// still call it, or the callback can hit a collected delegate.
        /// </summary>
        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_BeginJob(int in_PrinterHandle,
                                IntPtr in_pDevmode,
                                ref uint out_pJobID,
                                [MarshalAs(UnmanagedType.FunctionPtr)]
                                PSM_NOTIFYPRINTCOMPLETION_EX in_NotifyPrintCompletionEx,
                                IntPtr in_pPrintDC,
                                IntPtr in_pExReserve);

        /// <summary>
        /// The three IntPtr arguments are forwarded as raw addresses. This wrapper neither
        /// allocates nor frees them, so their memory belongs to the caller and must stay valid
        /// while the native side uses it. The new job id is written through ref into the caller's
        /// variable.
        /// </summary>
        public override int BeginJob(int in_PrinterHandle,
          IntPtr in_pDevmode,
          ref uint out_pJobID,
         PSM_NOTIFYPRINTCOMPLETION_EX in_NotifyPrintCompletionEx,
          IntPtr in_pPrintDC,
          IntPtr in_pExReserve)
        {
            int error = PSM_BeginJob(in_PrinterHandle, in_pDevmode, ref out_pJobID,
                in_NotifyPrintCompletionEx, in_pPrintDC, in_pExReserve);

            return error;
        }
        #endregion

        #region EndJob
        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_EndJob(int in_PrinterHandle, uint in_nJobID);

        /// <summary>
        /// Takes the uint job id that BeginJob wrote back.
        /// </summary>
        public override int EndJob(int in_PrinterHandle, uint in_nJobID)
        {
            int error = PSM_EndJob(in_PrinterHandle, in_nJobID);

            return error;
        }
        #endregion
        #region CancelJob
        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_CancelJob(int in_PrinterHandle, uint in_nJobID);

        /// <summary>
        /// Same shape as EndJob; the job id is forwarded as is.
        /// </summary>
        public override int CancelJob(int in_PrinterHandle, uint in_nJobID)
        {
            int error = PSM_CancelJob(in_PrinterHandle, in_nJobID);

            return error;
        }
        #endregion

        #region OpenPrinter
        /// <summary>
        /// in_PrinterName goes down as a null-terminated UTF-16 string. Each of the four callbacks
        /// becomes its own function pointer, with the same lifetime rule as the BeginJob delegate.
        /// </summary>
        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_OpenPrinter(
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

        public override int OpenPrinter(
        String in_PrinterName,
        ref int out_PrinterHandle,
            PSM_NOTIFYEVENT in_NotifyEvent,
            PSM_NOTIFYPRINTCOMPLETION in_NotifyPrintCompletion,
            PSM_NOTIFYMAINTENANCECOMPLETION in_NotifyMaintenanceCompletion,
            PSM_NOTIFYINITIALIZECOMPLETION in_NotifyInitializeCompletion)
        {
            // The caller's out_PrinterHandle variable receives the int handle through ref; the
            // handle-taking methods here expect that value as in_PrinterHandle.
            int error = PSM_OpenPrinter(in_PrinterName, ref out_PrinterHandle,
                in_NotifyEvent, in_NotifyPrintCompletion,
                in_NotifyMaintenanceCompletion, in_NotifyInitializeCompletion);

            return error;
        }
        #endregion
        #region ClosePrinter
        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_ClosePrinter(int in_PrinterHandle);

        public override int ClosePrinter(int in_PrinterHandle)
        {
            int error = PSM_ClosePrinter(in_PrinterHandle);

            return error;
        }
        #endregion
        #region GetPrinterStatus
        /// <summary>
        /// PSM_STATUS is passed by ref, so the native side fills the caller's own variable in
        /// place; C# requires that variable to be assigned before the call.
        /// </summary>
        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_GetPrinterStatus(int in_PrinterHandle, ref PSM_STATUS out_PrinterStatus);

        public override int GetPrinterStatus(int in_PrinterHandle, ref PSM_STATUS out_PrinterStatus)
        {
            int error = PSM_GetPrinterStatus(in_PrinterHandle, ref out_PrinterStatus);

            return error;
        }
        #endregion
        #region PrintRequest
        /// <summary>
        /// CharSet.Unicode matters only for strings without an explicit MarshalAs, and in_pImage
        /// already has LPWStr. By default, the bool is marshaled as a 4-byte Win32 BOOL, so the
        /// native parameter must be that size.
        /// </summary>
        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl, CharSet=CharSet.Unicode)]
        static extern int PSM_PrintRequest(
            int in_PrinterHandle,
            uint in_nJobID,
            int in_eImageType,
            [MarshalAs(UnmanagedType.LPWStr)]
        String in_pImage,
            PSMRect in_pstDrawRect,
            int in_nCopies,
            ref uint out_pPrintID,
            IntPtr in_pDevmode,
            bool in_bDisablePrintDraw,
            [MarshalAs(UnmanagedType.FunctionPtr)]
        PSM_OPTIONAL_PRINT_DRAW in_pCallbackOptionalPrintDraw,
            IntPtr in_pOptional);

        /// <summary>
        /// The MarshalAs on this managed override has no effect; conversion happens at the
        /// PSM_PrintRequest import. in_pDevmode and in_pOptional are caller-owned raw pointers.
        /// out_pPrintID receives the print id through ref, and the draw callback follows the same
        /// lifetime rule as the other delegates.
        /// </summary>
        public override int PrintRequest(
            int in_PrinterHandle,
            uint in_nJobID,
            int in_eImageType,
        [MarshalAs(UnmanagedType.LPWStr)]
        String in_pImage,
            PSMRect in_pstDrawRect,
            int in_nCopies,
            ref uint out_pPrintID,
            IntPtr in_pDevmode,
            bool in_bDisablePrintDraw,
        PSM_OPTIONAL_PRINT_DRAW in_pCallbackOptionalPrintDraw,
            IntPtr in_pOptional)
        {
            int error = PSM_PrintRequest(
                in_PrinterHandle, 
                in_nJobID, 
                in_eImageType, 
                in_pImage, 
                in_pstDrawRect, 
                in_nCopies, 
                ref out_pPrintID, 
                in_pDevmode, 
                in_bDisablePrintDraw, 
                in_pCallbackOptionalPrintDraw, 
                in_pOptional
                );

            return error;
        }
        #endregion

        #region ResetEvent
        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_ResetEvent(int in_PrinterHandle, int in_EventCode);

        /// <summary>
        /// in_EventCode is forwarded unchecked.
        /// </summary>
        public override int ResetEvent(int in_PrinterHandle, int in_EventCode)
        {
            int error = PSM_ResetEvent(in_PrinterHandle, in_EventCode);

            return error;
        }
        #endregion

        #region GetPrintingInformation
        /// <summary>
        /// No ref is used, so results reach the caller only through the [Out] copy-back into the
        /// object passed in. The caller reads them from that same instance after the call.
        /// </summary>
        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_GetPrintingInformation(int in_PrinterHandle, [Out]PSM_PRINTING_INFO out_pPrintingInfo);

        public override int GetPrintingInformation(int in_PrinterHandle, PSM_PRINTING_INFO out_pPrintingInfo)
        {
            int error = PSM_GetPrintingInformation(in_PrinterHandle, out_pPrintingInfo);

            return error;
        }
        #endregion

        #region GetSDKVersion
        /// <summary>
        /// A StringBuilder marshaled as LPWStr gives the native side a buffer sized by the
        /// builder's capacity, and the text is copied back afterwards. The caller must set Capacity
        /// large enough beforehand.
        /// </summary>
        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_GetSDKVersion([MarshalAs(UnmanagedType.LPWStr)]
            StringBuilder out_SDKVersion);

        public override int GetSDKVersion(StringBuilder out_SDKVersion)
        {
            int error = PSM_GetSDKVersion(out_SDKVersion);

            return error;
        }
        #endregion

        #region EnumRegisteredPrinters
        /// <summary>
        /// out_pstRegisteredPrinter is a raw buffer that the caller allocates, frees and later
        /// reads with Marshal methods; no struct marshaling happens here. in_cbBuf states its size,
        /// and out_pcbNeeded is written back through ref.
        /// </summary>
        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_EnumRegisteredPrinters(
           IntPtr out_pstRegisteredPrinter,
           UInt32 in_cbBuf,
            ref UInt32 out_pcbNeeded);

        public override int EnumRegisteredPrinters(
           IntPtr out_pstRegisteredPrinter,
           UInt32 in_cbBuf,
            ref UInt32 out_pcbNeeded)
        {
            int error = PSM_EnumRegisteredPrinters(out_pstRegisteredPrinter, in_cbBuf, ref out_pcbNeeded);

            return error;
        }
        #endregion

        #region GetPrinterInformation
        /// <summary>
        /// The same native export is declared once per result type. C# overload resolution on the
        /// static type of out_Parameter picks which declaration, and so which marshaled layout, is
        /// used. Nothing here checks that in_PrinterInfoID agrees with that type.
        /// </summary>
        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_GetPrinterInformation(
           int in_PrinterHandle,
           int in_PrinterInfoID,
           [Out] PSM_INFO_PAPER out_Parameter);

        /// <summary>
        /// Chosen when the caller passes a PSM_INFO_PAPER; the [Out] copy-back fills that object.
        /// </summary>
        public override int GetPrinterInformation(
            int in_PrinterHandle,
            int in_PrinterInfoID,
            PSM_INFO_PAPER out_Parameter)
        {
            int error = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);

            return error;
        }

        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_GetPrinterInformation(
           int in_PrinterHandle,
           int in_PrinterInfoID,
           [Out] PSM_INFO_PRINTER out_Parameter);

        public override int GetPrinterInformation(
            int in_PrinterHandle,
            int in_PrinterInfoID,
            PSM_INFO_PRINTER out_Parameter)
        {
            int error = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);

            return error;
        }

        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_GetPrinterInformation(
           int in_PrinterHandle,
           int in_PrinterInfoID,
           [Out] PSM_INFO_INKCARTRIDGE out_Parameter);

        public override int GetPrinterInformation(
            int in_PrinterHandle,
            int in_PrinterInfoID,
            PSM_INFO_INKCARTRIDGE out_Parameter)
        {
            int error = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);

            return error;
        }

        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_GetPrinterInformation(
           int in_PrinterHandle,
           int in_PrinterInfoID,
           [Out] PSM_INFO_TOTALNUMBERPRINT out_Parameter);

        public override int GetPrinterInformation(
            int in_PrinterHandle,
            int in_PrinterInfoID,
            PSM_INFO_TOTALNUMBERPRINT out_Parameter)
        {
            int error = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);

            return error;
        }

        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_GetPrinterInformation(
           int in_PrinterHandle,
           int in_PrinterInfoID,
           [Out] PSM_INFO_MAINTENANCETANK out_Parameter);

        public override int GetPrinterInformation(
            int in_PrinterHandle,
            int in_PrinterInfoID,
            PSM_INFO_MAINTENANCETANK out_Parameter)
        {
            int error = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);

            return error;
        }

        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_GetPrinterInformation(
           int in_PrinterHandle,
           int in_PrinterInfoID,
           [Out] PSM_INFO_FIRMWAREVESION out_Parameter);

        public override int GetPrinterInformation(
            int in_PrinterHandle,
            int in_PrinterInfoID,
            PSM_INFO_FIRMWAREVESION out_Parameter)
        {
            int error = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);

            return error;
        }

        [DllImport("PSM_SDKLib_Emu.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PSM_GetPrinterInformation(
           int in_PrinterHandle,
           int in_PrinterInfoID,
           [Out] PSM_INFO_PACK1 out_Parameter);

        /// <summary>
        /// Like the six overloads above, this differs only in the result type handed to the native
        /// export.
        /// </summary>
        public override int GetPrinterInformation(
            int in_PrinterHandle,
            int in_PrinterInfoID,
            PSM_INFO_PACK1 out_Parameter)
        {
            int error = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);

            return error;
        }
        #endregion
    }
}
