/*
 * Routes the printer SDK calls in CPUSBSL.dll through overrides of
 * MitsubishiCPUSBXPMNativeMethodsBase, so callers work against the base type while this class
 * binds the library. Each of the nine native wrappers takes MitsubishiLocker.Locker before calling
 * its extern twin in the nested NativeMethods class, so no two of them run at the same time from
 * different threads. Structures go by reference so the native side can fill them, and each int
 * result comes back unchanged. The paper and model checks answer without the library or the lock.
 */
using System;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBXPM
{
    public sealed class MitsubishiCPUSBXPMNativeMethodsQualanex : MitsubishiCPUSBXPMNativeMethodsBase
    {
        public override int CPU90GetFWInfo(ref CP90FWInfo p90FWInfo, ref CPDIDinfo pIDInfo)
        {
            // The lock is released even if the native call throws, so a failed call does not block
            // later ones.
            lock (MitsubishiLocker.Locker)
                return NativeMethods.CPU90GetFWInfo(ref p90FWInfo, ref pIDInfo);
        }

        public override int CPU9CheckPaperRemain(ref CPDPaperRemainParams pPaperRemain, ref CPDIDinfo pIDInfo)
        {
            lock (MitsubishiLocker.Locker)
                return NativeMethods.CPU9CheckPaperRemain(ref pPaperRemain, ref pIDInfo);
        }

        public override int CPU9CheckPrinter(ref CP9StatusInfo pStInfo, ref CPDIDinfo pIDInfo)
        {
            lock (MitsubishiLocker.Locker)
                return NativeMethods.CPU9CheckPrinter(ref pStInfo, ref pIDInfo);
        }

        public override int CPU9GetMediaType(ref CPDMediaType pMType, ref CPDIDinfo pIDInfo)
        {
            lock (MitsubishiLocker.Locker)
                return NativeMethods.CPU9GetMediaType(ref pMType, ref pIDInfo);
        }

        public override int CPU9GetTotalPrintCount2(ref int pdwCount, ref CPDIDinfo pIDInfo)
        {
            lock (MitsubishiLocker.Locker)
                return NativeMethods.CPU9GetTotalPrintCount2(ref pdwCount, ref pIDInfo);
        }

        public override int CPU9PrintJobCancel(ref CPDIDinfo pIDInfo)
        {
            lock (MitsubishiLocker.Locker)
                return NativeMethods.CPU9PrintJobCancel(ref pIDInfo);
        }

        /// <summary>
        /// The callback is marshalled as a raw function pointer, so the caller must keep the
        /// FNACBfunc delegate referenced for as long as native code may still call it, or it can be
        /// collected.
        /// </summary>
        public override int CPUASendImagePrint(ref CPAPrinterParams setP, ref CPDBandImageParams pBandImage, ref CPAImageEffectParams piep, bool memClear, FNACBfunc pfncb, int nJid, ref CPDIDinfo pIDInfo)
        {
            lock (MitsubishiLocker.Locker)
                return NativeMethods.CPUASendImagePrint(ref setP, ref pBandImage, ref piep, memClear, pfncb, nJid, ref pIDInfo);
        }

        /// <summary>
        /// Takes the same lock as the other calls, so setup cannot overlap a query or print running
        /// on another thread.
        /// </summary>
        public override void CPUXInit()
        {
            lock (MitsubishiLocker.Locker)
                NativeMethods.CPUXInit();
        }

        public override void CPUXInit2()
        {
            lock (MitsubishiLocker.Locker)
                NativeMethods.CPUXInit2();
        }

        /// <summary>
        /// The caller owns the memory behind pIDInfo and passes its byte size in infoSize;
        /// pSizeNeeded and pinfoNum are passed by reference so the library can write values back
        /// into them.
        /// </summary>
        public override int CPUXSearchPrinters(IntPtr pIDInfo, int infoSize, ref int pSizeNeeded, ref int pinfoNum)
        {
            lock (MitsubishiLocker.Locker)
                return NativeMethods.CPUXSearchPrinters(pIDInfo, infoSize, ref pSizeNeeded, ref pinfoNum);
        }



        /// <summary>
        /// Accepts media by its mediaDetail code alone: 0x50 or 0x03 returns true, and any other
        /// value, for example 0x04, returns false. No native call or lock is involved.
        /// </summary>
        public override bool IsPaperSupported(CPDMediaType mediaTypeInfo)
        {
            if (mediaTypeInfo.mediaDetail == 0x50)
            {
                return true;
            }
            if (mediaTypeInfo.mediaDetail == 0x03)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the CP90DWSL model is reported as supported; every other SdkModels value gives
        /// false.
        /// </summary>
        public override bool IsSdkModelSupported(SdkModels model)
        {
            return 
                model == SdkModels.CP90DWSL;
        }
        
        /// <summary>
        /// The extern declarations are private, so native calls from outside this class go through
        /// the locked overrides above.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("CPUSBSL.dll", EntryPoint = "CPU90GetFWInfo")]
            public extern static int CPU90GetFWInfo(ref CP90FWInfo p90FWInfo, ref CPDIDinfo pIDInfo);
            [DllImport("CPUSBSL.dll", EntryPoint = "CPU9CheckPaperRemain")]
            public extern static int CPU9CheckPaperRemain(ref CPDPaperRemainParams pPaperRemain, ref CPDIDinfo pIDInfo);
            [DllImport("CPUSBSL.dll", EntryPoint = "CPU9CheckPrinter")]
            public extern static int CPU9CheckPrinter(ref CP9StatusInfo pStInfo, ref CPDIDinfo pIDInfo);
            [DllImport("CPUSBSL.dll", EntryPoint = "CPU9GetMediaType")]
            public extern static int CPU9GetMediaType(ref CPDMediaType pMType, ref CPDIDinfo pIDInfo);
            [DllImport("CPUSBSL.dll", EntryPoint = "CPU9GetTotalPrintCount2")]
            public extern static int CPU9GetTotalPrintCount2(ref int pdwCount, ref CPDIDinfo pIDInfo);
            [DllImport("CPUSBSL.dll", EntryPoint = "CPU9PrintJobCancel")]
            public extern static int CPU9PrintJobCancel(ref CPDIDinfo pIDInfo);
            /// <summary>
            /// With no MarshalAs, memClear is marshalled as a four-byte Win32 BOOL.
            /// </summary>
            [DllImport("CPUSBSL.dll", EntryPoint = "CPUASendImagePrint")]
            public extern static int CPUASendImagePrint(
                ref CPAPrinterParams setP,
                ref CPDBandImageParams pBandImage,
                ref CPAImageEffectParams piep,
                bool memClear,
                [MarshalAs(UnmanagedType.FunctionPtr)]
                FNACBfunc pfncb,
                int nJid,
                ref CPDIDinfo pIDInfo
            );
            [DllImport("CPUSBSL.dll", EntryPoint = "CPUXInit")]
            public extern static void CPUXInit();
            [DllImport("CPUSBSL.dll", EntryPoint = "CPUXInit2")]
            public extern static void CPUXInit2();
            [DllImport("CPUSBSL.dll", EntryPoint = "CPUXSearchPrinters")]
            public extern static int CPUXSearchPrinters(IntPtr pIDInfo, int infoSize, ref int pSizeNeeded, ref int pinfoNum);
        }

    }
}
