/*
 * Binds the same entry points to CPUSBSL.dll instead of CPUSBM1.dll, for the one model that
 * MitsubishiCPUSBM1NativeMethodsBase leaves out. Each override takes MitsubishiLocker.Locker, the
 * lock the CPUSBM1.dll binding also uses, so calls into either library never overlap.
 * CPUMGetCountInfo and CPUMSendImagePrint have no binding here and throw NotSupportedException.
 * Its support checks narrow the base ones: only model CP90DWSL and only two media detail codes are
 * accepted.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBM1
{
    public sealed class MitsubishiCPUSBM1NativeMethodsQualanex : MitsubishiCPUSBM1NativeMethodsBase
    {
        /// <summary>
        /// Kept private so callers reach CPUSBSL.dll only through the locked overrides; it declares
        /// the same signatures as the other binding, except for the two CPUM calls.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("CPUSBSL.dll")]
            public static extern int CPU90GetFWInfo(ref CP90FWInfo p90FWInfo, ref CPDIDinfo pIDInfo);

            [DllImport("CPUSBSL.dll")]
            public static extern int CPU9CheckPaperRemain(ref CPDPaperRemainParams pPaperRemain, ref CPDIDinfo pIDInfo);

            [DllImport("CPUSBSL.dll")]
            public static extern int CPU9CheckPrinter(ref CP9StatusInfo pStInfo, ref CPDIDinfo pIDInfo);

            [DllImport("CPUSBSL.dll")]
            public static extern int CPU9GetMediaType(ref CPDMediaType pMType, ref CPDIDinfo pIDInfo);

            [DllImport("CPUSBSL.dll")]
            public static extern int CPU9GetTotalPrintCount2(ref int pdwCount, ref CPDIDinfo pIDInfo);

            [DllImport("CPUSBSL.dll")]
            public static extern int CPU9PrintJobCancel(ref CPDIDinfo pIDInfo);

            /// <summary>
            /// As with the other binding, the function pointer made from pfncb is valid only while
            /// the delegate is reachable, so the caller must keep it referenced for as long as the
            /// library may call it.
            /// </summary>
            [DllImport("CPUSBSL.dll")]
            public static extern int CPUASendImagePrint(ref CPAPrinterParams setP, ref CPDBandImageParams pBandImage, ref CPAImageEffectParams piep, bool memClear, [MarshalAs(UnmanagedType.FunctionPtr)] FNACBfunc pfncb, int nJid, ref CPDIDinfo pIDInfo);

            [DllImport("CPUSBSL.dll")]
            public static extern void CPUXInit();

            [DllImport("CPUSBSL.dll")]
            public static extern void CPUXInit2();

            /// <summary>
            /// MitsubishiCPUSBM1Api.GetPrinters calls this in two passes, so when that Api is built
            /// over this class, the search covers what CPUSBSL.dll reports.
            /// </summary>
            [DllImport("CPUSBSL.dll")]
            public static extern int CPUXSearchPrinters(IntPtr pIDInfo, int infoSize, ref int pSizeNeeded, ref int pinfoNum);
        }

        /// <summary>
        /// Same guarded pattern as every locked override here: Enter sets lockTaken_ only when it
        /// acquires the lock, and the finally releases only in that case.
        /// </summary>
        public override int CPU90GetFWInfo(ref CP90FWInfo p90FWInfo, ref CPDIDinfo pIDInfo)
        {
            bool lockTaken_ = false;
            try
            {
                // A call here waits while any call through the CPUSBM1.dll binding holds the lock,
                // since both classes lock MitsubishiLocker.Locker.
                Monitor.Enter(MitsubishiLocker.Locker, ref lockTaken_);
                return NativeMethods.CPU90GetFWInfo(ref p90FWInfo, ref pIDInfo);
            }
            finally
            {
                if (lockTaken_)
                    Monitor.Exit(MitsubishiLocker.Locker);
            }
        }

        public override int CPU9CheckPaperRemain(ref CPDPaperRemainParams pPaperRemain, ref CPDIDinfo pIDInfo)
        {
            bool lockTaken_ = false;
            try
            {
                Monitor.Enter(MitsubishiLocker.Locker, ref lockTaken_);
                return NativeMethods.CPU9CheckPaperRemain(ref pPaperRemain, ref pIDInfo);
            }
            finally
            {
                if (lockTaken_)
                    Monitor.Exit(MitsubishiLocker.Locker);
            }
        }

        public override int CPU9CheckPrinter(ref CP9StatusInfo pStInfo, ref CPDIDinfo pIDInfo)
        {
            bool lockTaken_ = false;
            try
            {
                Monitor.Enter(MitsubishiLocker.Locker, ref lockTaken_);
                return NativeMethods.CPU9CheckPrinter(ref pStInfo, ref pIDInfo);
            }
            finally
            {
                if (lockTaken_)
                    Monitor.Exit(MitsubishiLocker.Locker);
            }
        }

        public override int CPU9GetMediaType(ref CPDMediaType pMType, ref CPDIDinfo pIDInfo)
        {
            bool lockTaken_ = false;
            try
            {
                Monitor.Enter(MitsubishiLocker.Locker, ref lockTaken_);
                return NativeMethods.CPU9GetMediaType(ref pMType, ref pIDInfo);
            }
            finally
            {
                if (lockTaken_)
                    Monitor.Exit(MitsubishiLocker.Locker);
            }
        }

        public override int CPU9GetTotalPrintCount2(ref int pdwCount, ref CPDIDinfo pIDInfo)
        {
            bool lockTaken_ = false;
            try
            {
                Monitor.Enter(MitsubishiLocker.Locker, ref lockTaken_);
                return NativeMethods.CPU9GetTotalPrintCount2(ref pdwCount, ref pIDInfo);
            }
            finally
            {
                if (lockTaken_)
                    Monitor.Exit(MitsubishiLocker.Locker);
            }
        }

        public override int CPU9PrintJobCancel(ref CPDIDinfo pIDInfo)
        {
            bool lockTaken_ = false;
            try
            {
                Monitor.Enter(MitsubishiLocker.Locker, ref lockTaken_);
                return NativeMethods.CPU9PrintJobCancel(ref pIDInfo);
            }
            finally
            {
                if (lockTaken_)
                    Monitor.Exit(MitsubishiLocker.Locker);
            }
        }

        /// <summary>
        /// The whole image send runs under the lock, so status and paper checks from other threads
        /// wait until it returns.
        /// </summary>
        public override int CPUASendImagePrint(ref CPAPrinterParams setP, ref CPDBandImageParams pBandImage, ref CPAImageEffectParams piep, bool memClear, [MarshalAs(UnmanagedType.FunctionPtr)] FNACBfunc pfncb, int nJid, ref CPDIDinfo pIDInfo)
        {
            bool lockTaken_ = false;
            try
            {
                Monitor.Enter(MitsubishiLocker.Locker, ref lockTaken_);
                return NativeMethods.CPUASendImagePrint(ref setP, ref pBandImage, ref piep, memClear, pfncb, nJid, ref pIDInfo);
            }
            finally
            {
                if (lockTaken_)
                    Monitor.Exit(MitsubishiLocker.Locker);
            }
        }

        // unsupported
        public override int CPUMGetCountInfo(ref CPDCountInfo pMCountInfo, ref CPDIDinfo pIDInfo)
        {
            // Fails at once without touching the lock or the library; any caller reaching this
            // through the base type gets NotSupportedException, not a status code.
            throw new NotSupportedException();
        }

        // unsupported
        public override int CPUMSendImagePrint(ref CPMPrinterParams setP, ref CPDBandImageParams pBandImage, ref CPMImageEffectParams piep, bool memClear, FNACBfunc pfncb, int nJid, ref CPDIDinfo pIDInfo)
        {
            // Same as the count query: an image print through this path never reaches the library,
            // so printing through this class has to go through CPUASendImagePrint.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Runs under the shared lock when MitsubishiCPUSBM1Api is constructed over this class.
        /// </summary>
        public override void CPUXInit()
        {
            bool lockTaken_ = false;
            try
            {
                Monitor.Enter(MitsubishiLocker.Locker, ref lockTaken_);
                NativeMethods.CPUXInit();
            }
            finally
            {
                if (lockTaken_)
                    Monitor.Exit(MitsubishiLocker.Locker);
            }
        }

        public override void CPUXInit2()
        {
            bool lockTaken_ = false;
            try
            {
                Monitor.Enter(MitsubishiLocker.Locker, ref lockTaken_);
                NativeMethods.CPUXInit2();
            }
            finally
            {
                if (lockTaken_)
                    Monitor.Exit(MitsubishiLocker.Locker);
            }
        }

        public override int CPUXSearchPrinters(IntPtr pIDInfo, int infoSize, ref int pSizeNeeded, ref int pinfoNum)
        {
            bool lockTaken_ = false;
            try
            {
                Monitor.Enter(MitsubishiLocker.Locker, ref lockTaken_);
                return NativeMethods.CPUXSearchPrinters(pIDInfo, infoSize, ref pSizeNeeded, ref pinfoNum);
            }
            finally
            {
                if (lockTaken_)
                    Monitor.Exit(MitsubishiLocker.Locker);
            }
        }

        public override bool IsPaperSupported(CPDMediaType mediaTypeInfo)
        {
            // Only two mediaDetail values pass: 0x50 and 3 return true, while a media type with
            // mediaDetail 2 falls through to false. No other media field is looked at.
            if (mediaTypeInfo.mediaDetail == 0x50)//CP80DWSL_95mm
                return true;
            if (mediaTypeInfo.mediaDetail == 3)//CP80DWSL_95mm CP908DWSL (includes also "9X10 mm")
                return true;
            return false;
        }

        public override bool IsSdkModelSupported(SdkModels model)
        {
            // Accepts CP90DWSL alone, the one model the base check rejects. So for any model at
            // most one of the two bindings reports support, and an unknown model is rejected by
            // both.
            return model == SdkModels.CP90DWSL;
        }
    }
}
