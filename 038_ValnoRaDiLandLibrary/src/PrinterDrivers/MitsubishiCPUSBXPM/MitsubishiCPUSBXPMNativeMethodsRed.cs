/*
 * Provides a second binding to the same CPUSBXPM.dll entry points. Its wrappers match the standard
 * binding: each call passes its arguments on and returns the native result while holding
 * MitsubishiLocker.Locker. Because the standard binding uses that same lock object, calls through
 * the two classes are also serialized against each other. The only difference in behaviour is
 * IsSdkModelSupported, which drops the red-model exclusion, so models such as CP70DWS or
 * CPK606DWS_L count as supported.
 */
using System;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBXPM
{
	public sealed class MitsubishiCPUSBXPMNativeMethodsRed : MitsubishiCPUSBXPMNativeMethodsBase
	{
		/// <summary>
		/// These imports repeat the standard binding's names, signatures and DLL name, so both
		/// classes call the same exported functions.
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
			/// The callback goes to native code as a function pointer; keep the delegate alive for
			/// as long as the DLL may still call it.
			/// </summary>
			[DllImport( "CPUSBXPM.dll" )]
			public static extern Int32 CPUASendImagePrint(ref CPAPrinterParams setP, ref CPDBandImageParams pBandImage, ref CPAImageEffectParams piep, Boolean memClear, [MarshalAs(UnmanagedType.FunctionPtr)]FNACBfunc pfncb, int nJid, ref CPDIDinfo pIDInfo);

			[DllImport( "CPUSBXPM.dll" )]
			public static extern void CPUXInit();

			[DllImport( "CPUSBXPM.dll" )]
			public static extern void CPUXInit2();

			/// <summary>
			/// EntryPoint names the export explicitly; here it equals the method name.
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
			// Each wrapper holds the shared lock only for the length of one native call.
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

		public override void CPUXInit()
		{
			lock (MitsubishiLocker.Locker)
			{
				// This runs from the MitsubishiCPUSBXPMApi constructor when this binding is the
				// one passed in.
				NativeMethods.CPUXInit();
			}
		}

		public override void CPUXInit2()
		{
			lock (MitsubishiLocker.Locker)
			{
				NativeMethods.CPUXInit2();
			}
		}

		public override Int32 CPUXSearchPrinters(IntPtr pIDInfo, Int32 infoSize, ref Int32 pSizeNeeded, ref Int32 pinfoNum)
		{
			lock (MitsubishiLocker.Locker)
			{
				// This follows the same two-call pattern as the standard binding: a null buffer
				// with size 0 to learn the count, then a sized buffer to fill.
				return NativeMethods.CPUXSearchPrinters( pIDInfo, infoSize, ref pSizeNeeded, ref pinfoNum );
			}
		}

		/// <summary>
		/// Note: for red modifications CPU with 1200dpi
		/// </summary>
		public override Boolean IsSdkModelSupported( SdkModels model )
		{
			// CP90DWSL stays unsupported, as in the base. Every other model is supported when it
			// maps to a family, so CPD80DWS maps to D80 and gives true, while an unmapped model
			// gives false.
			if( model == SdkModels.CP90DWSL )
			{
				return false;
			}

			return GetFamilyPrinterModelBySdkPrinter( model ) != FamilyPrinterModel.Unknown;
		}
	}
}
