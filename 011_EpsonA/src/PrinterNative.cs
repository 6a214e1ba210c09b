/*
 * Changes one field of a printer's per-user default DEVMODE through the Windows spooler API. Both
 * public methods open the printer, size and fill a DEVMODE buffer with DocumentProperties, marshal
 * it into DEVMODE and edit one field. They then marshal it back, pass it to SetPrinter at level 9
 * inside PRINTER_INFO_9, free both buffers and close the handle. No state is shared between calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Epson_A
{
    class PrinterNative
    {
        /// <summary>
        /// DM_OUT_BUFFER makes DocumentProperties copy the current settings into the output buffer;
        /// DM_IN_BUFFER would merge an input DEVMODE.
        /// </summary>
        const int DM_IN_BUFFER = 8;
        const int DM_OUT_BUFFER = 2;
        const short CCDEVICENAME = 32;
        const short CCFORMNAME = 32;

        /// <summary>
        /// Values follow the Windows DMICMMETHOD constants stored in DEVMODE.dmICMMethod; USER
        /// marks where driver-defined methods begin.
        /// </summary>
        public enum DMICMMETHOD
        {
            NONE = 1,
            SYSTEM = 2,
            DRIVER = 3,
            DEVICE = 4,
            USER = 256
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinter", CharSet = CharSet.Unicode,
           CallingConvention = CallingConvention.StdCall)]
        static extern long OpenPrinter(string pPrinterName, ref IntPtr phPrinter,
           int pDefault);

        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Ansi)]
        static extern bool SetPrinter(IntPtr hPrinter, int Level, IntPtr pPrinter, int Command);


        // DocumentProperties
        //-----------------------------------
        [DllImport("winspool.Drv", EntryPoint = "DocumentPropertiesA", SetLastError = true,
           ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern Int32
          DocumentProperties(
          IntPtr hwnd,
          IntPtr hPrinter,
          [MarshalAs(UnmanagedType.LPStr)] string pDeviceNameg,
          IntPtr pDevModeOutput,
          ref IntPtr pDevModeInput,
          Int32 fMode
          );

        // ClosePrinter
        //------------------
        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true,
            ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool
            ClosePrinter(
            IntPtr hPrinter
        );

        /// <summary>
        /// Fields mirror the start of the native DEVMODE in order. The struct keeps the default
        /// Ansi character set, so each 32-character name takes one byte per character, matching
        /// what DocumentPropertiesA fills. Moving or resizing a field shifts every later one.
        /// </summary>
        struct DEVMODE
        {

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCDEVICENAME)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public short dmOrientation;
            public short dmPaperSize;
            public short dmPaperLength;
            public short dmPaperWidth;
            public short dmScale;
            public short dmCopies;
            public short dmDefaultSource;
            public short dmPrintQuality;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCFORMNAME)]
            public string dmFormName;
            public short dmUnusedPadding;
            public short dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            /// <summary>
            /// Mapping stops here, and StructureToPtr writes back only these bytes. Later DEVMODE
            /// fields and the driver's private dmDriverExtra data stay as the driver filled them.
            /// </summary>
            public int dmICMIntent;
        }

        /// <summary>
        /// Level 9 record holding only a DEVMODE pointer; StructureToPtr copies it into the buffer
        /// SetPrinter reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        class PRINTER_INFO_9
        {
            public IntPtr pDevMode;
        }

        public static void SetICMMethod(string printerName, DMICMMETHOD dmICMMethod)
        {
            IntPtr printerHandle = new IntPtr();
            PrinterNative.OpenPrinter(printerName, ref printerHandle, 0);

            IntPtr pDevMode = IntPtr.Zero;
            // With fMode 0 and no output buffer, the call returns the full DEVMODE size including
            // driver-private bytes, which the buffer must hold.
            Int32 size = DocumentProperties(new IntPtr(0), printerHandle,
              printerName, IntPtr.Zero, ref pDevMode, 0);

            IntPtr devModeData = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            // fMode lacks DM_IN_BUFFER, so the input argument is not read; the call only copies
            // current settings into devModeData.
            DocumentProperties(new IntPtr(0), printerHandle, printerName, devModeData, ref pDevMode, DM_OUT_BUFFER);

            DEVMODE devMode = (DEVMODE)System.Runtime.InteropServices.Marshal.PtrToStructure(devModeData, typeof(DEVMODE));

            devMode.dmICMMethod = (int)dmICMMethod;


            System.Runtime.InteropServices.Marshal.StructureToPtr(devMode, devModeData, true);


            PRINTER_INFO_9 pInfo = new PRINTER_INFO_9();
            pInfo.pDevMode = devModeData;

            IntPtr ptrPrintInfo = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(pInfo));
            System.Runtime.InteropServices.Marshal.StructureToPtr(pInfo, ptrPrintInfo, true);

            // Level 9 sets this printer's per-user default DEVMODE; for info levels Command must
            // be 0.
            SetPrinter(printerHandle, 9, ptrPrintInfo, 0);

            // Freed only after SetPrinter, since pInfo points into devModeData until the call
            // returns.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrPrintInfo);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(devModeData);

            ClosePrinter(printerHandle);
        }

        public static void SetPaperSize(string printerName, int dmPaperSize)
        {
            IntPtr printerHandle = new IntPtr();
            PrinterNative.OpenPrinter(printerName, ref printerHandle, 0);

            IntPtr pDevMode = IntPtr.Zero;
            Int32 size = DocumentProperties(new IntPtr(0), printerHandle,
              printerName, IntPtr.Zero, ref pDevMode, 0);

            IntPtr devModeData = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            DocumentProperties(new IntPtr(0), printerHandle, printerName, devModeData, ref pDevMode, DM_OUT_BUFFER);

            DEVMODE devMode = (DEVMODE)System.Runtime.InteropServices.Marshal.PtrToStructure(devModeData, typeof(DEVMODE));

            // The code is cast to short, so only values up to 32767 arrive unchanged.
            devMode.dmPaperSize = (short)dmPaperSize;


            System.Runtime.InteropServices.Marshal.StructureToPtr(devMode, devModeData, true);


            PRINTER_INFO_9 pInfo = new PRINTER_INFO_9();
            pInfo.pDevMode = devModeData;

            IntPtr ptrPrintInfo = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(pInfo));
            System.Runtime.InteropServices.Marshal.StructureToPtr(pInfo, ptrPrintInfo, true);

            SetPrinter(printerHandle, 9, ptrPrintInfo, 0);

            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrPrintInfo);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(devModeData);

            ClosePrinter(printerHandle);
        }
    }
}
