/*
 * Wraps a native-methods object and turns its raw calls into managed results. The constructor runs
 * the library's init through that object. GetMediaTypeStringFromHex maps a numeric media code to a
 * size label. GetPrinters asks the library for its device list and copies it into CPDIDinfo
 * values. Because init runs in the constructor, each new instance triggers another CPUXInit before
 * any search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBM1
{
    public class MitsubishiCPUSBM1Api
    {
        private readonly MitsubishiCPUSBM1NativeMethodsBase nativeMethods;

        public MitsubishiCPUSBM1Api(MitsubishiCPUSBM1NativeMethodsBase nativeMethods)
        {
            this.nativeMethods = nativeMethods;
            this.nativeMethods.CPUXInit();
        }

        public static string GetMediaTypeStringFromHex(UInt16 hex)
        {
            // Codes 4 and 132 both yield "13x18", and 15 and 143 both yield "15x20"; any code not
            // listed, including 0, yields "None" rather than throwing.
            switch (hex)
            {
                case 1:
                    return "9x13";
                case 2:
                    return "10x15";
                case 4:
                    return "13x18";
                case 132:
                    return "13x18";
                case 5:
                    return "15x23";
                case 15:
                    return "15x20";
                case 143:
                    return "15x20";
                default:
                    return "None";
            }
        }

        public IEnumerable<CPDIDinfo> GetPrinters()
        {
            int sizeNeeded = 0;
            int infoNum = 0;
            List<CPDIDinfo> printers = new List<CPDIDinfo>();
            // This first pass, with a null buffer and zero size, is used only to read the device
            // count into infoNum; if that stays 0 the method returns an empty list without
            // allocating.
            nativeMethods.CPUXSearchPrinters(IntPtr.Zero, 0, ref sizeNeeded, ref infoNum);
            if (infoNum > 0)
            {
                int count = infoNum;
                int objSize = Marshal.SizeOf(typeof(CPDIDinfo));
                // The buffer holds count back-to-back structures, so with 3 printers entry i
                // starts at byte i * objSize: at 0, at objSize and at 2 * objSize.
                int size = objSize * count;
                IntPtr p = Marshal.AllocHGlobal(size);
                nativeMethods.CPUXSearchPrinters(p, size, ref sizeNeeded, ref infoNum);
                for (int i = 0; i < count; i++)
                {
                    // populate CPDIDinfo from pointer
                    CPDIDinfo printer = (CPDIDinfo)Marshal.PtrToStructure(new IntPtr(p.ToInt64() + (i * objSize)), typeof(CPDIDinfo));
                    Marshal.ReadInt16(p);
                    // data1
                    Marshal.ReadInt16(p, 2);
                    // data2
                    IntPtr serialPtr = new IntPtr(p.ToInt64() + 4);
                    // 4 ~ data3[6]
                    Marshal.PtrToStringAnsi(serialPtr, 6);
                    Marshal.ReadInt16(p, 10);
                    // 10 ~ reserve[30]    
                    printers.Add(printer);
                }
                Marshal.FreeHGlobal(p);
            }
            return printers;
        }
    }
}
