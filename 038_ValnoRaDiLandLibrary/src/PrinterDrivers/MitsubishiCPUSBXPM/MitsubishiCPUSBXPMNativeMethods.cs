/*
 * Binds the entry points of CPUSBXPM.dll through P/Invoke and exposes each one as an override of
 * the abstract base, so callers can hold the base type. Each wrapper passes its arguments on
 * unchanged and returns the native result, but only while holding MitsubishiLocker.Locker. The red
 * binding uses the same lock object, so at most one thread is inside an SDK call made through
 * either class at a time. Model support rules come unchanged from the base class.
 */
using System;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBXPM {
	public sealed class MitsubishiCPUSBXPMNativeMethods : MitsubishiCPUSBXPMNativeMethodsBase
	{
		/// <summary>
		/// The raw imports sit in a private nested class, so the only way to reach them is through
		/// the locked overrides below.
		/// </summary>
		private static class NativeMethods {

			[DllImport( "CPUSBXPM.dll" )]
			public static extern Int32 CPU90GetFWInfo(ref CP90FWInfo p90FWInfo, ref CPDIDinfo pIDInfo);

			[DllImport( "CPUSBXPM.dll" )]
			public static extern Int32 CPU9CheckPaperRemain(ref CPDPaperRemainParams pPaperRemain, ref CPDIDinfo pIDInfo);

			[DllImport( "CPUSBXPM.dll" )]
			public static extern Int32 CPU9CheckPrinter(ref CP9StatusInfo pStInfo, ref CPDIDinfo pIDInfo);

			[DllImport( "CPUSBXPM.dll" )]
			public static extern Int32 CPU9GetMediaType(ref CPDMediaType pMType, ref CPDIDinfo pIDInfo);

			[DllImport( "CPUSBXPM.dll" )]
			public static extern Int32 CPU9GetTotalPrintCount2(ref Int32 pdwCount, ref CPDIDinfo pIDInfo);

			[DllImport( "CPUSBXPM.dll" )]
			public static extern Int32 CPU9PrintJobCancel(ref CPDIDinfo pIDInfo);

			/// <summary>
			/// The callback is marshalled as a native function pointer. The delegate object must
			/// stay referenced for as long as the DLL may call it, because the native side holds
			/// only the pointer and the garbage collector does not see it.
			/// </summary>
			[DllImport( "CPUSBXPM.dll" )]
			public static extern Int32 CPUASendImagePrint(ref CPAPrinterParams setP, ref CPDBandImageParams pBandImage, ref CPAImageEffectParams piep, Boolean memClear, [MarshalAs(UnmanagedType.FunctionPtr)]FNACBfunc pfncb, int nJid, ref CPDIDinfo pIDInfo);

			[DllImport( "CPUSBXPM.dll" )]
			public static extern void CPUXInit();

			[DllImport( "CPUSBXPM.dll" )]
			public static extern void CPUXInit2();

			/// <summary>
			/// The buffer is an IntPtr rather than an array, so a caller can pass IntPtr.Zero with
			/// size 0 to ask only for the needed size and the count, as GetPrinters does.
			/// </summary>
			[DllImport( "CPUSBXPM.dll", EntryPoint = "CPUXSearchPrinters" )]
			public static extern Int32 CPUXSearchPrinters( IntPtr pIDInfo, Int32 infoSize, ref Int32 pSizeNeeded, ref Int32 pinfoNum );
		}

		/// <summary>
		/// note: CPU9GetFWInfo rename to CPU90GetFWInfo
		/// </summary>
		public override Int32 CPU90GetFWInfo(
			ref CP90FWInfo p90FWInfo,
			ref CPDIDinfo pIDInfo)
		{
			// The lock statement releases the lock when the native call returns or throws, so one
			// failing call does not block later ones.
			lock (MitsubishiLocker.Locker)
			{
				return NativeMethods.CPU90GetFWInfo( ref p90FWInfo, ref pIDInfo );
			}
		}

		public override Int32 CPU9CheckPaperRemain(ref CPDPaperRemainParams pPaperRemain, ref CPDIDinfo pIDInfo)
		{
			lock (MitsubishiLocker.Locker)
			{
				return NativeMethods.CPU9CheckPaperRemain( ref pPaperRemain, ref pIDInfo );
			}
		}

		public override Int32 CPU9CheckPrinter(ref CP9StatusInfo pStInfo, ref CPDIDinfo pIDInfo)
		{
			lock (MitsubishiLocker.Locker)
			{
				return NativeMethods.CPU9CheckPrinter( ref pStInfo, ref pIDInfo );
			}
		}

		public override Int32 CPU9GetMediaType(ref CPDMediaType pMType, ref CPDIDinfo pIDInfo)
		{
			lock (MitsubishiLocker.Locker)
			{
				return NativeMethods.CPU9GetMediaType( ref pMType, ref pIDInfo );
			}
		}

		public override Int32 CPU9GetTotalPrintCount2(ref Int32 pdwCount, ref CPDIDinfo pIDInfo)
		{
			lock (MitsubishiLocker.Locker)
			{
				return NativeMethods.CPU9GetTotalPrintCount2( ref pdwCount, ref pIDInfo );
			}
		}

		public override Int32 CPU9PrintJobCancel(ref CPDIDinfo pIDInfo)
		{
			lock (MitsubishiLocker.Locker)
			{
				return NativeMethods.CPU9PrintJobCancel( ref pIDInfo );
			}
		}

		public override Int32 CPUASendImagePrint(ref CPAPrinterParams setP, ref CPDBandImageParams pBandImage, ref CPAImageEffectParams piep, Boolean memClear, [MarshalAs(UnmanagedType.FunctionPtr)]MitsubishiCPUSBXPMNativeMethodsBase.FNACBfunc pfncb, int nJid, ref CPDIDinfo pIDInfo)
		{
			lock (MitsubishiLocker.Locker)
			{
				return NativeMethods.CPUASendImagePrint( ref setP, ref pBandImage, ref piep, memClear, pfncb, nJid, ref pIDInfo );
			}
		}

		/// <summary>
		/// Init function SDK for operate.
		/// </summary>
		public override void CPUXInit()
		{
			lock (MitsubishiLocker.Locker)
			{
				// The MitsubishiCPUSBXPMApi constructor also reaches this call, so each new API
				// object initializes the SDK again under this lock.
				NativeMethods.CPUXInit();
			}
		}

		/// <summary>
		/// Init function 2 for operate.
		/// </summary>
		public override void CPUXInit2()
		{
			lock (MitsubishiLocker.Locker)
			{
				NativeMethods.CPUXInit2();
			}
		}

		/// <summary>
		/// To search CP94-90, and acquire their identification information.
		/// </summary>
		public override Int32 CPUXSearchPrinters(IntPtr pIDInfo, Int32 infoSize, ref Int32 pSizeNeeded, ref Int32 pinfoNum)
		{
			lock (MitsubishiLocker.Locker)
			{
				// pSizeNeeded and pinfoNum are written back to the caller's variables through ref
				// once the native call returns.
				return NativeMethods.CPUXSearchPrinters( pIDInfo, infoSize, ref pSizeNeeded, ref pinfoNum );
			}
		}
	}
}
