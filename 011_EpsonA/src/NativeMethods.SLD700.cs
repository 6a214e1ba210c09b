/*
 * Exposes the functions of the native PSM_SDKLib.dll to managed code. Each public override in
 * SLD700NativeMethods forwards its arguments unchanged to a private Cdecl P/Invoke of the same
 * shape and returns the native int untouched, so a failure never becomes an exception here. Values
 * are passed along by handle: OpenPrinter writes an int handle that the per-printer calls take,
 * and BeginJob writes a job ID that PrintRequest, EndJob and CancelJob take. Callers compare the
 * returned ints against PSMERROR. The other enums and delegates name the values and callback
 * shapes that cross the native boundary.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Epson_A
{
    /// <summary>
    /// Holds no fields, so each call depends only on its arguments and on the native library's own
    /// state. A failed native call shows up only as a nonzero return value, which every caller has
    /// to check.
    /// </summary>
    internal class SLD700NativeMethods : NativeMethods
    {
        /// <summary>
        /// The completion delegate is converted to a native function pointer. The marshaler keeps a
        /// delegate alive only for the length of the call, so if native code calls it later, the
        /// caller must keep its own reference for as long as those calls can arrive.
        /// </summary>
        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_BeginJob(int in_PrinterHandle, IntPtr in_pDevmode, ref uint out_pJobID, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYPRINTCOMPLETION_EX in_NotifyPrintCompletionEx, IntPtr in_pPrintDC, IntPtr in_pExReserve);

        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_CancelJob(int in_PrinterHandle, uint in_nJobID);

        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_ClosePrinter(int in_PrinterHandle);

        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_EndJob(int in_PrinterHandle, uint in_nJobID);

        /// <summary>
        /// The buffer is raw memory owned by the caller. in_cbBuf tells native code how many bytes
        /// at that pointer it may write, and native code writes a byte count back into
        /// out_pcbNeeded through the ref.
        /// </summary>
        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_EnumRegisteredPrinters(IntPtr out_pstRegisteredPrinter, uint in_cbBuf, ref uint out_pcbNeeded);

        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_ExitInstance();

        /// <summary>
        /// Seven overloads share one native entry point and differ only in the managed type of the
        /// third argument. The info ID passed beside it is not checked against that type anywhere
        /// in this class, so a caller must pair each ID with the matching object type.
        /// </summary>
        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_PAPER out_Parameter);

        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_PRINTER out_Parameter);

        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_INKCARTRIDGE out_Parameter);

        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_TOTALNUMBERPRINT out_Parameter);

        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_MAINTENANCETANK out_Parameter);

        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_FIRMWAREVESION out_Parameter);

        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, [Out] PSM_INFO_PACK1 out_Parameter);

        /// <summary>
        /// PSM_STATUS is an int-based enum passed by ref, so native code writes a 32-bit value into
        /// it. That value is kept even if it matches no named member.
        /// </summary>
        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrinterStatus(int in_PrinterHandle, ref PSM_STATUS out_PrinterStatus);

        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetPrintingInformation(int in_PrinterHandle, [Out] PSM_PRINTING_INFO out_pPrintingInfo);

        /// <summary>
        /// The marshaler passes native code a wide-character buffer sized by the StringBuilder's
        /// capacity, so the caller must give the builder enough capacity before the call.
        /// </summary>
        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_GetSDKVersion([MarshalAs(UnmanagedType.LPWStr)] StringBuilder out_SDKVersion);

        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_InitializePrinter(int in_PrinterHandle, int in_InitializeFlag);

        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_InitInstance();

        /// <summary>
        /// Registers four callbacks in a single call and receives the printer handle through the
        /// ref. The same lifetime rule as BeginJob applies to every delegate passed here.
        /// </summary>
        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_OpenPrinter([MarshalAs(UnmanagedType.LPWStr)] string in_PrinterName, ref int out_PrinterHandle, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYEVENT in_NotifyEvent, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYPRINTCOMPLETION in_NotifyPrintCompletion, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYMAINTENANCECOMPLETION in_NotifyMaintenanceCompletion, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_NOTIFYINITIALIZECOMPLETION in_NotifyInitializeCompletion);

        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_PreparePrint(int in_PrinterHandle);

        /// <summary>
        /// The image path is marshaled as LPWStr by its own attribute. The bool uses the default
        /// P/Invoke marshaling, a 4-byte Win32 BOOL, and PSMRect is passed by value.
        /// </summary>
        [DllImport("PSM_SDKLib.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_PrintRequest(int in_PrinterHandle, uint in_nJobID, int in_eImageType, [MarshalAs(UnmanagedType.LPWStr)] string in_pImage, PSMRect in_pstDrawRect, int in_nCopies, ref uint out_pPrintID, IntPtr in_pDevmode, bool in_bDisablePrintDraw, [MarshalAs(UnmanagedType.FunctionPtr)] PSM_OPTIONAL_PRINT_DRAW in_pCallbackOptionalPrintDraw, IntPtr in_pOptional);

        [DllImport("PSM_SDKLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PSM_ResetEvent(int in_PrinterHandle, int in_EventCode);

        /// <summary>
        /// out_pJobID is filled in by native code through the ref. Its value is meaningful only
        /// when the returned code is PSMERROR_NO_ERROR.
        /// </summary>
        public override int BeginJob(int in_PrinterHandle, IntPtr in_pDevmode, ref uint out_pJobID, PSM_NOTIFYPRINTCOMPLETION_EX in_NotifyPrintCompletionEx, IntPtr in_pPrintDC, IntPtr in_pExReserve)
        {
            var psmErrorCode = PSM_BeginJob(in_PrinterHandle, in_pDevmode, ref out_pJobID, in_NotifyPrintCompletionEx, in_pPrintDC, in_pExReserve);

            return psmErrorCode;
        }

        public override int CancelJob(int in_PrinterHandle, uint in_nJobID)
        {
            var psmErrorCode = PSM_CancelJob(in_PrinterHandle, in_nJobID);

            return psmErrorCode;
        }

        /// <summary>
        /// Nothing here clears the caller's copy of the handle, so after this call the caller must
        /// stop passing it to other methods.
        /// </summary>
        public override int ClosePrinter(int in_PrinterHandle)
        {
            var psmErrorCode = PSM_ClosePrinter(in_PrinterHandle);

            return psmErrorCode;
        }

        public override int EndJob(int in_PrinterHandle, uint in_nJobID)
        {
            var psmErrorCode = PSM_EndJob(in_PrinterHandle, in_nJobID);

            return psmErrorCode;
        }

        /// <summary>
        /// Passes the caller's pointer straight through. Nothing here allocates or frees memory, so
        /// the buffer must stay valid until the call returns.
        /// </summary>
        public override int EnumRegisteredPrinters(IntPtr out_pstRegisteredPrinter, uint in_cbBuf, ref uint out_pcbNeeded)
        {
            var psmErrorCode = PSM_EnumRegisteredPrinters(out_pstRegisteredPrinter, in_cbBuf, ref out_pcbNeeded);

            return psmErrorCode;
        }

        public override int ExitInstance()
        {
            var psmErrorCode = PSM_ExitInstance();

            return psmErrorCode;
        }

        /// <summary>
        /// The compile-time type of out_Parameter decides which private import runs. For example, a
        /// PSM_INFO_FIRMWAREVESION argument selects the import declared with that type, whatever ID
        /// is given.
        /// </summary>
        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_FIRMWAREVESION out_Parameter)
        {
            var psmErrorCode = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);

            return psmErrorCode;
        }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_INKCARTRIDGE out_Parameter)
        {
            var psmErrorCode = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);

            return psmErrorCode;
        }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_MAINTENANCETANK out_Parameter)
        {
            var psmErrorCode = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);

            return psmErrorCode;
        }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_PACK1 out_Parameter)
        {
            var psmErrorCode = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);

            return psmErrorCode;
        }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_PAPER out_Parameter)
        {
            var psmErrorCode = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);

            return psmErrorCode;
        }

        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_PRINTER out_Parameter)
        {
            var psmErrorCode = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);

            return psmErrorCode;
        }

        /// <summary>
        /// Like the other information overloads, this one writes its result into the object the
        /// caller supplied rather than returning a new one.
        /// </summary>
        public override int GetPrinterInformation(int in_PrinterHandle, int in_PrinterInfoID, PSM_INFO_TOTALNUMBERPRINT out_Parameter)
        {
            var psmErrorCode = PSM_GetPrinterInformation(in_PrinterHandle, in_PrinterInfoID, out_Parameter);

            return psmErrorCode;
        }

        /// <summary>
        /// The caller's variable is passed through by reference. Check the returned code before
        /// trusting the status it holds.
        /// </summary>
        public override int GetPrinterStatus(int in_PrinterHandle, ref PSM_STATUS out_PrinterStatus)
        {
            var psmErrorCode = PSM_GetPrinterStatus(in_PrinterHandle, ref out_PrinterStatus);

            return psmErrorCode;
        }

        public override int GetPrintingInformation(int in_PrinterHandle, PSM_PRINTING_INFO out_pPrintingInfo)
        {
            var psmErrorCode = PSM_GetPrintingInformation(in_PrinterHandle, out_pPrintingInfo);

            return psmErrorCode;
        }

        /// <summary>
        /// The version text ends up in the caller's StringBuilder. This method returns only the
        /// error code.
        /// </summary>
        public override int GetSDKVersion(StringBuilder out_SDKVersion)
        {
            var psmErrorCode = PSM_GetSDKVersion(out_SDKVersion);

            return psmErrorCode;
        }

        public override int InitializePrinter(int in_PrinterHandle, int in_InitializeFlag)
        {
            var psmErrorCode = PSM_InitializePrinter(in_PrinterHandle, in_InitializeFlag);

            return psmErrorCode;
        }

        public override int InitInstance()
        {
            var psmErrorCode = PSM_InitInstance();

            return psmErrorCode;
        }

        /// <summary>
        /// The delegates are not stored anywhere in this class, so holding them for the lifetime of
        /// the open handle is the caller's job.
        /// </summary>
        public override int OpenPrinter(string in_PrinterName, ref int out_PrinterHandle, PSM_NOTIFYEVENT in_NotifyEvent, PSM_NOTIFYPRINTCOMPLETION in_NotifyPrintCompletion, PSM_NOTIFYMAINTENANCECOMPLETION in_NotifyMaintenanceCompletion, PSM_NOTIFYINITIALIZECOMPLETION in_NotifyInitializeCompletion)
        {
            var psmErrorCode = PSM_OpenPrinter(in_PrinterName, ref out_PrinterHandle, in_NotifyEvent, in_NotifyPrintCompletion, in_NotifyMaintenanceCompletion, in_NotifyInitializeCompletion);

            return psmErrorCode;
        }

        public override int PreparePrint(int in_PrinterHandle)
        {
            var psmErrorCode = PSM_PreparePrint(in_PrinterHandle);

            return psmErrorCode;
        }

        /// <summary>
        /// in_pDevmode and in_pOptional are passed on as raw pointers, so IntPtr.Zero reaches
        /// native code as a null pointer. out_pPrintID comes back through the ref in the same way
        /// the job ID does in BeginJob.
        /// </summary>
        public override int PrintRequest(int in_PrinterHandle, uint in_nJobID, int in_eImageType, [MarshalAs(UnmanagedType.LPWStr)] string in_pImage, PSMRect in_pstDrawRect, int in_nCopies, ref uint out_pPrintID, IntPtr in_pDevmode, bool in_bDisablePrintDraw, PSM_OPTIONAL_PRINT_DRAW in_pCallbackOptionalPrintDraw, IntPtr in_pOptional)
        {
            var psmErrorCode = PSM_PrintRequest(in_PrinterHandle, in_nJobID, in_eImageType, in_pImage, in_pstDrawRect, in_nCopies, ref out_pPrintID, in_pDevmode, in_bDisablePrintDraw, in_pCallbackOptionalPrintDraw, in_pOptional);

            return psmErrorCode;
        }

        /// <summary>
        /// Takes an event code as a plain int, so a PSM_EVENTINFOCODE member must be cast before it
        /// is passed.
        /// </summary>
        public override int ResetEvent(int in_PrinterHandle, int in_EventCode)
        {
            var psmErrorCode = PSM_ResetEvent(in_PrinterHandle, in_EventCode);

            return psmErrorCode;
        }
    }

    /// <summary>
    /// Success is 0 and every failure is negative, grouped by size: -1 to -27, -100, -200 to -202
    /// and -1000 to -1002. Casting a returned int that has no member here still gives a PSMERROR
    /// holding that number, so a switch over it needs a default branch.
    /// </summary>
    public enum PSMERROR
    {
        PSMERROR_NO_ERROR = 0,

        PSMERROR_PARAMETER = -1,
        PSMERROR_INVALIDPRINTER = -2,
        PSMERROR_NOTOPENPRINTER = -3,
        PSMERROR_NOTCLOSEPRINTER = -4,
        PSMERROR_NOTGETSDKVER = -5,
        PSMERROR_NOTUSESTATUSMONITOR = -6,
        PSMERROR_NOTGETSTATUS = -7,
        PSMERROR_NOTGETINFORMATION = -8,
        PSMERROR_NOTPREPAREPRINT = -9,
        PSMERROR_NOTCANCELPREPAREPRINT = -10,
        PSMERROR_NOTRESETEVENT = -11,
        PSMERROR_NOTSETINFORMATION = -12,
        PSMERROR_NOTPERFORMMAINTENANCE = -13,
        PSMERROR_RUNNINGMAINTENANCE = -14,
        PSMERROR_NOTINITIALIZE = -15,
        PSMERROR_DIFFERENT_STATUS = -16,
        PSMERROR_NOTNEED_FIRMUPDATE = -17,
        PSMERROR_NOTENOUGH_INK = -18,
        PSMERROR_NOTENOUGH_MAINTEBOX = -19,
        PSMERROR_NOPAPER = -20,
        PSMERROR_OFFLINE = -21,
        PSMERROR_EXIST_JOBS = -22,
        PSMERROR_BUSY = -23,
        PSMERROR_AID_OFF = -24,
        PSMERROR_NOTINITINSTANCE = -25,
        PSMERROR_NOTEXITINSTANCE = -26,
        PSMERROR_NOTENUMPRINTERS = -27,

        PSMERROR_MEMORY = -100,

        PSMERROR_PRINT_FAILED_REQUEST = -200,
        PSMERROR_PRINT_SEQUENCE = -201,
        PSMERROR_PRINT_FATAL = -202,

        PSMERROR_LOCK_REJECT_REQUEST = -1000,
        PSMERROR_LOCK_FILEMAPPING = -1001,
        PSMERROR_LOCK_REJECT_REQUEST_MAINTENANCETOOL = -1002,
    }

    /// <summary>
    /// Here OK is 1, while PSMERROR uses 0 for success, so the two kinds of result cannot be
    /// checked the same way.
    /// </summary>
    public enum PSM_COMPLETION
    {
        PSM_COMPLETION_NG = 0,
        PSM_COMPLETION_OK = 1,
    }

    /// <summary>
    /// The values are neither contiguous nor sorted; for example 39901 sits between 35101 and
    /// 32101. Match them by equality, not by range or index.
    /// </summary>
    public enum PSM_EVENTINFOCODE
    {
        PSM_EVENTINFOCODE_PRINTERDISCONNECTED = 35101,
        PSM_EVENTINFOCODE_SYSTEMERROR = 39901,
        PSM_EVENTINFOCODE_HARDWAREERROR1 = 32101,
        PSM_EVENTINFOCODE_HARDWAREERROR2 = 32102,
        PSM_EVENTINFOCODE_HARDWAREERROR3 = 32103,
        PSM_EVENTINFOCODE_HARDWAREERROR4 = 32104,
        PSM_EVENTINFOCODE_PAPERTYPEMISMATCH = 25201,
        PSM_EVENTINFOCODE_NUMBEROFPRINTINGOVERFLOW = 25202,
    }

    /// <summary>
    /// Names the three results of a firmware version comparison: same, old and new.
    /// </summary>
    public enum PSM_FIRMWARE_VERSION
    {
        PSM_FIRMWARE_VERSION_SAME = 0,
        PSM_FIRMWARE_VERSION_OLD = 1,
        PSM_FIRMWARE_VERSION_NEW = 2,
    }

    /// <summary>
    /// Mirrors a native int flag, so a raw field can be cast to it. Any value other than 0 or 1 has
    /// no name.
    /// </summary>
    public enum PSM_FLAG
    {
        PSM_FLAG_YES = 1,
        PSM_FLAG_NO = 0,
    }

    /// <summary>
    /// IDs 5, 6 and 8 have no members. Each named ID has a GetPrinterInformation overload whose
    /// object type carries the same suffix.
    /// </summary>
    public enum PSM_INFO_ID
    {
        PSM_INFO_ID_PRINTER = 0,
        PSM_INFO_ID_FIRMWAREVERSION = 1,
        PSM_INFO_ID_PAPER = 2,
        PSM_INFO_ID_INKCARTRIDGE = 3,
        PSM_INFO_ID_MAINTENANCETANK = 4,
        PSM_INFO_ID_TOTALNUMBERPRINT = 7,
        PSM_INFO_ID_PACK1 = 9,
    }

    /// <summary>
    /// Passed as a plain int to InitializePrinter, so members are cast before the call.
    /// </summary>
    public enum PSM_INITIALIZE_FLAG
    {
        PSM_INIT_STANDARD = 0,
        PSM_INIT_PREPAREPRINT_NOZZLECHECK_OFF = 2,
        PSM_INIT_PREPAREPRINT_NOZZLECHECK_ON = 4,
    }

    /// <summary>
    /// Runs contiguously from 0 (yellow) to 7 (reserved2), so a cast value can index an array of
    /// eight entries.
    /// </summary>
    public enum PSM_INK_ID
    {
        PSM_INK_ID_YELLOW = 0,
        PSM_INK_ID_LIGHTCYAN = 1,
        PSM_INK_ID_CYAN = 2,
        PSM_INK_ID_LIGHTMAGENTA = 3,
        PSM_INK_ID_BLACK = 4,
        PSM_INK_ID_MAGENTA = 5,
        PSM_INK_ID_RESERVED1 = 6,
        PSM_INK_ID_RESERVED2 = 7
    }

    /// <summary>
    /// Each delegate fixes the signature that native code uses when it calls back. Instances passed
    /// to OpenPrinter, BeginJob or PrintRequest must stay referenced by the caller while callbacks
    /// can still arrive.
    /// </summary>
    public delegate void PSM_NOTIFYEVENT(PSM_EVENTINFO in_EventInfo);

    public delegate void PSM_NOTIFYINITIALIZECOMPLETION(PSM_INITIALIZECOMPLETEINFO in_InitializeCompletionInfo);

    public delegate void PSM_NOTIFYMAINTENANCECOMPLETION(PSM_MAINTENANCECOMPLETEINFO in_MaintenanceCompletionInfo);

    public delegate void PSM_NOTIFYPRINTCOMPLETION(PSM_PRINTCOMPLETIONINFO in_PrintCompletionInfo);

    public delegate void PSM_NOTIFYPRINTCOMPLETION_EX(PSM_PRINTCOMPLETIONINFO_EX in_pPrintCompletionInfoEx);

    public delegate void PSM_OPTIONAL_PRINT_DRAW(PSM_OPTIONAL_PRINT_DRAW_INFO in_pOptionalDrawInfo);

    /// <summary>
    /// -1 is the only named value, so any other product value reaches callers as a bare number
    /// after casting.
    /// </summary>
    public enum PSM_PAPERPRODUCT
    {
        PSM_PAPERPRODUCT_UNKNOWN = -1,
    }

    /// <summary>
    /// Each nonzero value equals the named width in millimetres, rounded to a whole number. For
    /// example, 6 inch is 152.4 mm and is stored as 152, and 4 inch is 101.6 mm and is stored as
    /// 102.
    /// </summary>
    public enum PSM_PAPERWIDTH
    {
        PSM_PAPERWIDTH_0 = 0,
        PSM_PAPERWIDTH_4INCH = 102,
        PSM_PAPERWIDTH_5INCH = 127,
        PSM_PAPERWIDTH_6INCH = 152,
        PSM_PAPERWIDTH_8INCH = 203,
        PSM_PAPERWIDTH_A4 = 210,
    }

    /// <summary>
    /// Separates completion of a whole job from completion of a single print.
    /// </summary>
    public enum PSM_PRINT_COMPLETE_OBJECT
    {
        PSM_PRINT_COMPLETE_OBJECT_JOB = 0,
        PSM_PRINT_COMPLETE_OBJECT_PRINT = 1
    }

    /// <summary>
    /// Here SUCCESS is 0, unlike PSM_COMPLETION_OK, which is 1, so these result codes must not be
    /// mixed up.
    /// </summary>
    public enum PSM_PRINT_COMPLETE_RESULT
    {
        PSM_PRINT_COMPLETE_RESULT_SUCCESS = 0,
        PSM_PRINT_COMPLETE_RESULT_CANCEL = 1,
        PSM_PRINT_COMPLETE_RESULT_FAILED = 2
    }

    public enum PSM_PRINT_IMAGE_SOURCE
    {
        PSM_PRINT_IMAGE_SOURCE_FILE = 0,
        PSM_PRINT_IMAGE_SOURCE_STREAM = 1
    }

    /// <summary>
    /// There is no member for 0, so default(PSM_REPLY_BUTTON) is an unnamed value and does not
    /// stand for any button.
    /// </summary>
    public enum PSM_REPLY_BUTTON
    {
        PSM_REPLY_BUTTON_1 = 1,
        PSM_REPLY_BUTTON_2 = 2,
        PSM_REPLY_BUTTON_3 = 3,
        PSM_REPLY_BUTTON_4 = 4,
    }

    /// <summary>
    /// Values 7 to 99 are unnamed and FIRMUPDATE is 100. A status written by GetPrinterStatus can
    /// therefore fall between named members.
    /// </summary>
    public enum PSM_STATUS
    {
        PSM_STATUS_STANDBY = 0,
        PSM_STATUS_PRINTING = 1,
        PSM_STATUS_ERROR = 2,
        PSM_STATUS_OPERATING = 3,
        PSM_STATUS_SLEEP = 4,
        PSM_STATUS_OFFLINE = 5,
        PSM_STATUS_BUSY = 6,
        PSM_STATUS_FIRMUPDATE = 100,
    }
}
