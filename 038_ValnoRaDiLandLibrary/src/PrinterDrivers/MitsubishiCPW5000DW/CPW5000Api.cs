/*
 * Wraps a printer SDK loaded from CPW5000.dll. CPW5000NativeMethods declares the P/Invoke entry
 * points, and CPW5000Api turns them into managed calls. Constructing a CPW5000Api runs W5Init, so
 * the SDK is initialized before that instance makes any query. GetPrinters yields W5IDinfo
 * structs. Each of the other query methods takes one of these and passes it by reference to choose
 * the target printer.
 */
#region USINGS

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

#endregion

namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPW5000DW
{
    public class CPW5000Api
    {

        public CPW5000Api()
        {
            CPW5000NativeMethods.W5Init();
        }

        public System.Collections.Generic.IEnumerable<W5IDinfo> GetPrinters()
        {
            int sizeNeeded = 0;
            int infoNum = 0;
            List<W5IDinfo> printers = new List<W5IDinfo>();

            // This first call passes no buffer and a size of zero only to learn how many printers
            // exist, which it reports through infoNum.
            CPW5000NativeMethods.W5SearchPrinters(IntPtr.Zero, 0, ref sizeNeeded, ref infoNum);

            if (infoNum > 0)
            {
                // The count from the sizing call is kept, so the read loop uses it even if the
                // second call reports a different infoNum.
                int numPrinters = infoNum;
                int itemSize = Marshal.SizeOf(typeof(W5IDinfo));
                int s = itemSize * numPrinters;
                IntPtr buffer = Marshal.AllocHGlobal(s);

                CPW5000NativeMethods.W5SearchPrinters(buffer, s, ref sizeNeeded, ref infoNum);

                for (int i = 0; i < numPrinters; i++)
                {
                    // Each struct is copied out at offset i × itemSize. For three printers the
                    // buffer holds 3 × itemSize bytes, and the last struct starts 2 × itemSize
                    // bytes in.
                    W5IDinfo pinfo = (W5IDinfo)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + (i * itemSize)), typeof(W5IDinfo));
                    printers.Add(pinfo);
                }

                // The unmanaged buffer is released only after every struct has been copied into
                // the managed list. When no printers are found, nothing is allocated and an empty
                // list is returned.
                Marshal.FreeHGlobal(buffer);
            }

            return printers;
        }

        public Tuple<W5StatusInfo, W5MediaInfo> GetPrinterStatus(W5IDinfo pIDInfo)
        {
            W5StatusInfo wStInfo = new W5StatusInfo();
            W5MediaInfo wMediaInfo = new W5MediaInfo();

            // A failed query (any SDK return code but Error_NoError) gives null rather than
            // structs in whatever state the call left them.
            if (CPW5000NativeMethods.W5CheckPrinter(ref wStInfo, ref wMediaInfo, ref pIDInfo) != (int)Result.Error_NoError)
            {
                return null;
            }

            return Tuple.Create(wStInfo, wMediaInfo);
        }

        public W5PrinterCountInfo GetPrinterCounters(W5IDinfo pIDInfo)
        {
            W5PrinterCountInfo w5PrinterCountInfo = new W5PrinterCountInfo();

            // The SDK return code is not inspected here, so the caller gets the struct in whatever
            // state the call left it.
            CPW5000NativeMethods.W5GetPrinterCount(ref w5PrinterCountInfo, ref pIDInfo);

            return w5PrinterCountInfo;
        }

        public W5PrinterInfo GetPrinterInfo(W5IDinfo pIDInfo)
        {
            W5PrinterInfo w5PrinterInfo = new W5PrinterInfo();

            CPW5000NativeMethods.W5GetPrinterInfo(ref w5PrinterInfo, ref pIDInfo);

            return w5PrinterInfo;
        }

        public string GetSdkVersion()
        {
            W5SDKInfo w5SdkInfo = new W5SDKInfo();
            CPW5000NativeMethods.W5GetSDKInfo(ref w5SdkInfo);
            return w5SdkInfo.version_info;
        }

    }

    public sealed class CPW5000NativeMethods
    {
        /// <summary>
        /// Callback signature handed to W5SendImagePrint as an unmanaged function pointer. The
        /// delegate must stay referenced for as long as the SDK may call it, because passing it
        /// does not keep it alive.
        /// </summary>
        public delegate void FNACBfunc(uint dwErr, short PrintFlag, short PrintUsbNo, int nJid, int CopyNumber);

        [DllImport("CPW5000.dll")]
        public static extern int W5CheckJob(ref W5StatusJobInfo pStJobInfo, int nJid, ref W5IDinfo pIDInfo);

        [DllImport("CPW5000.dll")]
        public static extern int W5CheckPrinter(ref W5StatusInfo pStInfo, ref W5MediaInfo pMediaInfo, ref W5IDinfo pIDInfo);

        [DllImport("CPW5000.dll")]
        public static extern int W5GetErrorHistory(ref W5ErrorHistory pHistory, ref W5IDinfo pIDInfo);

        [DllImport("CPW5000.dll")]
        public static extern int W5GetPrinterCount(ref W5PrinterCountInfo pPrinterCountInfo, ref W5IDinfo pIDInfo);

        [DllImport("CPW5000.dll")]
        public static extern int W5GetPrinterInfo(ref W5PrinterInfo pPrinterInfo, ref W5IDinfo pIDInfo);

        [DllImport("CPW5000.dll")]
        public static extern int W5GetSDKInfo(ref W5SDKInfo pSDKInfo);

        [DllImport("CPW5000.dll")]
        public static extern void W5Init();

        [DllImport("CPW5000.dll")]
        public static extern int W5JobCancel(ref W5IDinfo pIDInfo);

        [DllImport("CPW5000.dll")]
        public static extern int W5PrinterReboot(ref W5IDinfo pIDInfo);

        /// <summary>
        /// Called first with IntPtr.Zero and size zero to get the count, then with a buffer of
        /// infoSize bytes that receives consecutive W5IDinfo structs.
        /// </summary>
        [DllImport("CPW5000.dll")]
        public static extern int W5SearchPrinters(IntPtr pIDInfo, int infoSize, ref int pSizeNeeded, ref int pinfoNum);

        [DllImport("CPW5000.dll")]
        public static extern int W5SendImagePrint(ref W5PrintDataParams ppdp,
                                                [MarshalAs(UnmanagedType.FunctionPtr)]FNACBfunc pfncb,
                                                ref int pnJid,
                                                ref W5IDinfo pIDInfo);
    }
}
