/*
 * Declares cdecl P/Invoke entry points into the native AlvovexAPI.dll, plus one managed helper
 * that picks a printer for a paper format. Most calls take the IntPtr handle produced by
 * AlvovexNew, and that handle is passed through the loading, editing, drawing, printing and saving
 * calls. Every handle-taking call must therefore come after AlvovexNew and before AlvovexDelete.
 * The configuration and list calls take no handle; they work on structs passed by reference or
 * return native memory as a raw pointer. Result codes come back as ALVOVEX_RESULT and are not
 * checked in this class, so callers must inspect them.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex
{
    /// <summary>
    /// Each extern binds by its exact EntryPoint name, and the runtime loads AlvovexAPI.dll lazily.
    /// A missing DLL or entry point therefore surfaces as an exception at the first call that needs
    /// it, not at startup.
    /// </summary>
    public static class AlvovexNativeMethods
    {
        /// <summary>
        /// The contour array is marshalled as a pointer to its first POINT, with no element count
        /// passed alongside it. POINT's managed layout must match the native struct.
        /// </summary>
        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexAddContour", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexAddContour(IntPtr hknf, POINT[] p_contour);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexClear", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AlvovexClear(IntPtr hknf);

        /// <summary>
        /// AlvovexDelete releases a handle returned by AlvovexNew; the handle must not be used after this
        /// call.
        /// </summary>
        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexDelete", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AlvovexDelete(IntPtr hknf);

        /// <summary>
        /// DeleteContour, DisableContour, EnableContour and ToggleContour all pick their target
        /// contour by an x, y point rather than by an index or id.
        /// </summary>
        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexDeleteContour", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexDeleteContour(IntPtr hknf, int x, int y);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexDisableContour", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexDisableContour(IntPtr hknf, int x, int y);

        /// <summary>
        /// Draw renders onto the device context handle hdc that the caller supplies, using the
        /// chosen draw mode.
        /// </summary>
        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexDraw", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexDraw(IntPtr hknf, IntPtr hdc, ALVOVEX_DRAW_MODE mode);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexEnableContour", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexEnableContour(IntPtr hknf, int x, int y);

        /// <summary>
        /// p_opt is passed by reference, so the native code reads the caller's struct and any
        /// changes it writes are visible to the caller after the call returns.
        /// </summary>
        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexFindContour", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexFindContour(IntPtr hknf, ref ALVOVEX_CONTOUR_OPTION p_opt);

        /// <summary>
        /// Cutter configuration is addressed by cutter_id alone, with no handle. The get call fills
        /// p_cfg_cutter, and SetCutterConfig takes the same struct type for the same id.
        /// </summary>
        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexGetCutterConfig", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexGetCutterConfig(ref ALVOVEX_CONFIG_CUTTER p_cfg_cutter, ALVOVEX_CUTTER cutter_id);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexGetCutterId", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AlvovexGetCutterId(IntPtr hknf);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexGetCutterName", CallingConvention = CallingConvention.Cdecl)]
        public static extern string AlvovexGetCutterName(IntPtr hknf);

        /// <summary>
        /// The default configuration is also handle-free and uses one struct type for both the get
        /// and the set call, so a struct read here can be edited and passed to
        /// AlvovexSetDefaultConfig.
        /// </summary>
        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexGetDefaultConfig", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexGetDefaultConfig(ref ALVOVEX_CONFIG p_cfg);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexGetHeight", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AlvovexGetHeight(IntPtr hknf);

        /// <summary>
        /// The list calls return a bare address with no marshalling, so the caller must read the
        /// native memory at that address itself.
        /// </summary>
        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexGetListCutter", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AlvovexGetListCutter();

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexGetListPrinter", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AlvovexGetListPrinter();

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexGetOrientation", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AlvovexGetOrientation(IntPtr hknf);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexGetPrinterId", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AlvovexGetPrinterId(IntPtr hknf);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexGetPrinterName", CallingConvention = CallingConvention.Cdecl)]
        public static extern string AlvovexGetPrinterName(IntPtr hknf);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexGetWidth", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AlvovexGetWidth(IntPtr hknf);
        /// <summary>
        /// The IsEmpty calls answer through ALVOVEX_RESULT rather than bool, so the caller has to
        /// compare the returned code.
        /// </summary>
        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexIsEmptyContour", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexIsEmptyContour(IntPtr hknf);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexIsEmptyImage", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexIsEmptyImage(IntPtr hknf);

        /// <summary>
        /// Load and Save calls marshal file names as UTF-16 (LPWStr), so paths containing non-ASCII
        /// characters reach the native side unchanged.
        /// </summary>
        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexLoadContour", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexLoadContour(IntPtr hknf, [MarshalAs(UnmanagedType.LPWStr)] string contour_file_name);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexLoadImage", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexLoadImage(IntPtr hknf, [MarshalAs(UnmanagedType.LPWStr)] string image_file_name);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexLoadAlvovex", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexLoadAlvovex(IntPtr hknf, [MarshalAs(UnmanagedType.LPWStr)] string alvovex_file_name);

        /// <summary>
        /// Creates the native handle used by the other calls; the caller owns it and must release
        /// it with AlvovexDelete.
        /// </summary>
        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexNew", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AlvovexNew(ALVOVEX_ORIENTATION orientation, ALVOVEX_PRINTER printer_id, ALVOVEX_CUTTER cutter_id);

        /// <summary>
        /// The Print calls take a window handle, which is a different kind of handle from the
        /// device context AlvovexDraw uses.
        /// </summary>
        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexPrint", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexPrint(IntPtr hknf, IntPtr hwnd);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexPrintContour", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexPrintContour(IntPtr hknf, IntPtr hwnd);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexPrintImage", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexPrintImage(IntPtr hknf, IntPtr hwnd);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexSaveContour", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexSaveContour(IntPtr hknf, [MarshalAs(UnmanagedType.LPWStr)] string contour_file_name);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexSaveImage", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexSaveImage(IntPtr hknf, [MarshalAs(UnmanagedType.LPWStr)] string image_file_name);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexSaveAlvovex", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexSaveAlvovex(IntPtr hknf, [MarshalAs(UnmanagedType.LPWStr)] string alvovex_file_name);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexSetCutterConfig", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexSetCutterConfig(ref ALVOVEX_CONFIG_CUTTER p_cfg_cutter, ALVOVEX_CUTTER cutter_id);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexSetDefaultConfig", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexSetDefaultConfig(ref ALVOVEX_CONFIG p_cfg);

        [DllImportAttribute("AlvovexAPI.dll", EntryPoint = "AlvovexToggleContour", CallingConvention = CallingConvention.Cdecl)]
        public static extern ALVOVEX_RESULT AlvovexToggleContour(IntPtr hknf, int x, int y);


        /// <summary>
        /// Maps a format name to a printer by substring search. Short sizes are tested first, then
        /// long sizes, and anything else falls back to IDP. Contains is ordinal and case-sensitive,
        /// so "10X15" with a capital X matches neither list, and formatName must not be null.
        /// </summary>
        public static ALVOVEX_PRINTER GetPrinterFromFormat(string formatName)
        {
            var shortPaperTypes = new string[] { "10x15", "15x10", "4x6", "6x4" };
            var longPaperTypes = new string[] { "15x20", "20x15", "6x8", "8x6" };

            // Example: "Print 4x6 glossy" contains "4x6" and returns CPC90_64 here. A name holding
            // both a short and a long size, such as "10x15+15x20", also returns here because this
            // test runs first.
            if (shortPaperTypes.Any(x => formatName.Contains(x)))
            {
                return ALVOVEX_PRINTER.ALVOVEX_PRINTER_CPC90_64_ID;
            }
            else if (longPaperTypes.Any(x => formatName.Contains(x)))
            {
                // Example: "Photo 6x8" contains none of the short sizes but does contain "6x8", so
                // it yields JOYSPACE_86.
                return ALVOVEX_PRINTER.ALVOVEX_PRINTER_JOYSPACE_86_ID;
            }
            else
            {
                // Any name containing none of the eight sizes, such as "A4", ends here.
                return ALVOVEX_PRINTER.ALVOVEX_PRINTER_IDP_ID;
            }
        }
    }
}
