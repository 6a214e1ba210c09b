using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ValnoRa.DiLand.Library.PrinterDrivers.FujiDE100
{
    /// <summary>
    /// The DE100 SDK externals (PIF_* calls and the PHIF_* info handles), as the driver calls them.
    /// Every call returns an E_PIF_RESULT code.
    /// </summary>
    internal static class DE100NativeMethods
    {
        private const string Dll = "PIF.dll";

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void EVENT_CALLBACK_PROC(IntPtr eventInfo, uint dwOnOff);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ORDER_CALLBACK_PROC(IntPtr orderInfo);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int PIF_Open();

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int PIF_Close();

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int PIF_GetPrinterList(StringBuilder printerList, ref uint number);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int PIF_DevGetPrinterInfo(char machineId, ref IntPtr hInfo);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int PIF_DevGetSetupInfo(char machineId, ref IntPtr hInfo);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int PIF_DevGetPixelCount(char machineId, ref ST_PRINT_SIZE printSize, ref uint width, ref uint height);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int PIF_DevSetCallbackAddress(char machineId, EVENT_CALLBACK_PROC eventCallback, ORDER_CALLBACK_PROC orderCallback);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int PHIF_GetValue(IntPtr hInfo, StringBuilder name, StringBuilder value);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int PHIF_GetNValue(IntPtr hInfo, StringBuilder name, uint index, StringBuilder value);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int PHIF_ReleaseHandle(IntPtr hInfo);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int PIF_StartOrder(StringBuilder orderHandle);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int PIF_Print(StringBuilder orderHandle, ref ST_IMAGE_DATA imageData, ST_PARAM[] parameters, uint count);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int PIF_EndOrder(StringBuilder orderHandle);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int PIF_CancelOrder(StringBuilder orderHandle);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int PIF_SendCommand(ST_PARAM[] parameters, uint count);
    }

    /// <summary>
    /// The printer status the info handle reports as "PrinterStatus".
    /// </summary>
    public enum PrinterStatus
    {
        Offline = 0,
        Ready = 1,
        Printing = 2
    }

    /// <summary>
    /// The status of an order the order callback reports: 2 completed, 7 canceled.
    /// </summary>
    public enum OrderStatus
    {
        Completed = 2,
        Canceled = 7
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ST_PARAM
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string value;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ST_IMAGE_DATA
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string imagePath;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ST_PRINT_SIZE
    {
        public int mmPaperWidth;
        public int mmPaperHeight;
        public uint resolution;
        public int mmBorderLeft;
        public int mmBorderRight;
        public int mmBorderTop;
        public int mmBorderBottom;
        public uint booklet;
        public uint openSide;
        public uint border;
        public uint buffer2;
        public uint buffer3;
        public uint buffer4;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ST_ORDER_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string orderNo;
        public uint status;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string printSizeName;
        public uint mmPaperWidth;
        public uint mmPaperHeight;
        public uint orderNum;
        public uint printedNum;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string receptionTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string completionTime;
        public char machineID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string ohnd;
    }
}
