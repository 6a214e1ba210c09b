/*
 * Binds each entry point of CPUSBM1.dll and exposes it through the overrides that
 * MitsubishiCPUSBM1NativeMethodsBase requires, so callers such as MitsubishiCPUSBM1Api depend only
 * on the abstract type and can be given either this binding or
 * MitsubishiCPUSBM1NativeMethodsQualanex. Every override takes the shared MitsubishiLocker.Locker
 * before calling into the library and releases it afterwards, so no two calls through this class
 * run at once. Because the other binding takes the same lock, calls into both libraries are
 * serialized together. Return codes and ref outputs are handed back unchanged; no override
 * interprets or checks them.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBM1
{
    public sealed class MitsubishiCPUSBM1NativeMethods : MitsubishiCPUSBM1NativeMethodsBase
    {
        /// <summary>
        /// The raw P/Invoke declarations are kept private, so the only route from this class into
        /// CPUSBM1.dll is through the locked overrides below. The imports set no CallingConvention
        /// or CharSet, so the platform defaults apply.
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// The ref parameters reach the library as pointers to the caller's structures, so the
            /// results it writes end up in the caller's variables.
            /// </summary>
            [DllImport("CPUSBM1.dll")]
            public static extern int CPU90GetFWInfo(ref CP90FWInfo p90FWInfo, ref CPDIDinfo pIDInfo);

            [DllImport("CPUSBM1.dll")]
            public static extern int CPU9CheckPaperRemain(ref CPDPaperRemainParams pPaperRemain, ref CPDIDinfo pIDInfo);

            [DllImport("CPUSBM1.dll")]
            public static extern int CPU9CheckPrinter(ref CP9StatusInfo pStInfo, ref CPDIDinfo pIDInfo);

            [DllImport("CPUSBM1.dll")]
            public static extern int CPU9GetMediaType(ref CPDMediaType pMType, ref CPDIDinfo pIDInfo);

            [DllImport("CPUSBM1.dll")]
            public static extern int CPU9GetTotalPrintCount2(ref int pdwCount, ref CPDIDinfo pIDInfo);

            [DllImport("CPUSBM1.dll")]
            public static extern int CPU9PrintJobCancel(ref CPDIDinfo pIDInfo);

            /// <summary>
            /// The FNACBfunc delegate is passed as a native function pointer; if the library keeps
            /// that pointer after the call returns, the caller has to keep the delegate referenced
            /// so the garbage collector does not reclaim it.
            /// </summary>
            [DllImport("CPUSBM1.dll")]
            public static extern int CPUASendImagePrint(ref CPAPrinterParams setP, ref CPDBandImageParams pBandImage, ref CPAImageEffectParams piep, bool memClear, [MarshalAs(UnmanagedType.FunctionPtr)] FNACBfunc pfncb, int nJid, ref CPDIDinfo pIDInfo);

            [DllImport("CPUSBM1.dll")]
            public static extern int CPUMGetCountInfo(ref CPDCountInfo pMCountInfo, ref CPDIDinfo pIDInfo);

            [DllImport("CPUSBM1.dll")]
            public static extern int CPUMSendImagePrint(ref CPMPrinterParams setP, ref CPDBandImageParams pBandImage, ref CPMImageEffectParams piep, bool memClear, [MarshalAs(UnmanagedType.FunctionPtr)] FNACBfunc pfncb, int nJid, ref CPDIDinfo pIDInfo);

            [DllImport("CPUSBM1.dll")]
            public static extern void CPUXInit();

            [DllImport("CPUSBM1.dll")]
            public static extern void CPUXInit2();

            /// <summary>
            /// MitsubishiCPUSBM1Api calls this once with IntPtr.Zero and size 0 to read the count
            /// through pinfoNum, then again with a buffer sized for that many CPDIDinfo entries.
            /// </summary>
            [DllImport("CPUSBM1.dll")]
            public static extern int CPUXSearchPrinters(IntPtr pIDInfo, int infoSize, ref int pSizeNeeded, ref int pinfoNum);
        }

        /// <summary>
        /// Every override uses this pattern. The lockTaken_ flag lets the finally block release the
        /// monitor only if Monitor.Enter actually acquired it, so an exception thrown before
        /// acquisition never leads to an Exit on an unowned lock, which would raise
        /// SynchronizationLockException.
        /// </summary>
        public override int CPU90GetFWInfo(ref CP90FWInfo p90FWInfo, ref CPDIDinfo pIDInfo)
        {
            bool lockTaken_ = false;
            try
            {
                // This blocks until no other thread is inside any call guarded by the same lock,
                // whether in this class or in the other binding.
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
        /// The lock is held for the whole native call, so while an image is being sent every other
        /// guarded call, including status checks from other threads, waits for it to return.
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

        /// <summary>
        /// The count query and the print call below are bound to the library only in this class;
        /// the other binding throws NotSupportedException for both.
        /// </summary>
        public override int CPUMGetCountInfo(ref CPDCountInfo pMCountInfo, ref CPDIDinfo pIDInfo)
        {
            bool lockTaken_ = false;
            try
            {
                Monitor.Enter(MitsubishiLocker.Locker, ref lockTaken_);
                return NativeMethods.CPUMGetCountInfo(ref pMCountInfo, ref pIDInfo);
            }
            finally
            {
                if (lockTaken_)
                    Monitor.Exit(MitsubishiLocker.Locker);
            }
        }

        public override int CPUMSendImagePrint(ref CPMPrinterParams setP, ref CPDBandImageParams pBandImage, ref CPMImageEffectParams piep, bool memClear, [MarshalAs(UnmanagedType.FunctionPtr)] FNACBfunc pfncb, int nJid, ref CPDIDinfo pIDInfo)
        {
            bool lockTaken_ = false;
            try
            {
                Monitor.Enter(MitsubishiLocker.Locker, ref lockTaken_);
                return NativeMethods.CPUMSendImagePrint(ref setP, ref pBandImage, ref piep, memClear, pfncb, nJid, ref pIDInfo);
            }
            finally
            {
                if (lockTaken_)
                    Monitor.Exit(MitsubishiLocker.Locker);
            }
        }

        /// <summary>
        /// MitsubishiCPUSBM1Api calls this from its constructor, so it runs under the lock once for
        /// each Api instance created.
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

        /// <summary>
        /// Wrapped the same way as CPUXInit; with no return value, it gives the caller no status to
        /// check.
        /// </summary>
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

        /// <summary>
        /// Passes the caller's raw buffer pointer through untouched. The caller owns that memory
        /// and must size it to infoSize bytes, and the lock keeps any other guarded call from
        /// running while the library fills it.
        /// </summary>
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
    }
}
