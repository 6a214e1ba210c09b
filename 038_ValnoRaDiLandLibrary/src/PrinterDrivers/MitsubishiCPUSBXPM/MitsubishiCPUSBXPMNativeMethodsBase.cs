/*
 * Defines the contract that every SDK binding implements, along with model rules the bindings
 * share. Subclasses supply the native calls. The base maps SDK model codes to printer families and
 * decides which models are supported, using a red-model list that a subclass can bypass by
 * overriding IsSdkModelSupported. A printer's identification struct reaches the same mapping
 * through its printerID.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBXPM
{
	public abstract class MitsubishiCPUSBXPMNativeMethodsBase
	{
		/// <summary>
		/// This is the callback signature passed to CPUASendImagePrint; its parameter types and
		/// order must match what the DLL calls with.
		/// </summary>
		public delegate void FNACBfunc(UInt32 dwErr, Int16 PrintFlag, Int16 PrintUsbNo, Int32 nJid, Int32 CopyNumber);

		/// <summary>
		/// note: CPU9GetFWInfo rename to CPU90GetFWInfo
		/// </summary>
		public abstract Int32 CPU90GetFWInfo(
			ref CP90FWInfo p90FWInfo,
			ref CPDIDinfo pIDInfo);

		public abstract Int32 CPU9CheckPaperRemain(ref CPDPaperRemainParams pPaperRemain, ref CPDIDinfo pIDInfo);

		public abstract Int32 CPU9CheckPrinter(ref CP9StatusInfo pStInfo, ref CPDIDinfo pIDInfo);

		public abstract Int32 CPU9GetMediaType(ref CPDMediaType pMType, ref CPDIDinfo pIDInfo);

		public abstract Int32 CPU9GetTotalPrintCount2(ref Int32 pdwCount, ref CPDIDinfo pIDInfo);

		public abstract Int32 CPU9PrintJobCancel(ref CPDIDinfo pIDInfo);

		public abstract Int32 CPUASendImagePrint(ref CPAPrinterParams setP, ref CPDBandImageParams pBandImage, ref CPAImageEffectParams piep, Boolean memClear, [MarshalAs(UnmanagedType.FunctionPtr)]MitsubishiCPUSBXPMNativeMethodsBase.FNACBfunc pfncb, int nJid, ref CPDIDinfo pIDInfo);

		/// <summary>
		/// Init function for operate.
		/// </summary>
		public abstract void CPUXInit();

		public abstract void CPUXInit2();

		/// <summary>
		/// To search CP94-90, and acquire their identification information.
		/// </summary>
		public abstract Int32 CPUXSearchPrinters(IntPtr pIDInfo, Int32 infoSize, ref Int32 pSizeNeeded, ref Int32 pinfoNum);

		/// <summary>
		/// The base IsSdkModelSupported rejects every model listed here, even though each one maps
		/// to a known family; the red binding's override does not consult this list.
		/// </summary>
		protected SdkModels[] MitsubishiRedModels = new SdkModels[] {
			SdkModels.CP70DWS,
			SdkModels.CP707DWS_U,
			SdkModels.CP707DWS_L,
			SdkModels.CPD80DWS,
			SdkModels.CPK60DWS,
			SdkModels.CPK606DWS,
			SdkModels.CPK606DWS_U,
			SdkModels.CPK606DWS_L
		};

		public FamilyPrinterModel GetFamilyPrinterModelBySdkPrinter(SdkModels model)
		{
			switch (model)
			{
				case SdkModels.CP70D:
				case SdkModels.CP707D_U:
				case SdkModels.CP707D_L:
				case SdkModels.CP70DWS:
				case SdkModels.CP707DWS_U:
				case SdkModels.CP707DWS_L:
					return FamilyPrinterModel.D70;

				case SdkModels.CPD80D:
				case SdkModels.CPD80DWS:
					return FamilyPrinterModel.D80;

				case SdkModels.CP90D:
				case SdkModels.CP90DWSL:
					return FamilyPrinterModel.D90;

				case SdkModels.CPK60D:
				case SdkModels.CPK606D:
				case SdkModels.CPK606D_U:
				case SdkModels.CPK606D_L:
				case SdkModels.CPK60DWS:
				case SdkModels.CPK606DWS:
				case SdkModels.CPK606DWS_U:
				case SdkModels.CPK606DWS_L:
					return FamilyPrinterModel.K60;

				// Any model not listed above, including a printerID value that matches no enum
				// member, maps to Unknown.
				default:
					return FamilyPrinterModel.Unknown;
			}
		}

		public FamilyPrinterModel GetFamilyPrinterModelBySdkPrinter(CPDIDinfo printer)
		{
			// printerID is cast straight to SdkModels, so an unrecognised id yields Unknown rather
			// than an exception.
			return GetFamilyPrinterModelBySdkPrinter( (SdkModels)printer.printerID );
		}

		/// <summary>
		/// By default every media type is accepted; a subclass can override this to restrict paper.
		/// </summary>
		public virtual Boolean IsPaperSupported(CPDMediaType mediaTypeInfo)
		{
			return true;
		}

		public virtual bool IsSdkModelSupported( SdkModels model )
		{
			// CP90DWSL is refused first, even though it maps to D90. For example, CPD80DWS is in
			// the red list and gives false, while CPD80D passes both checks, maps to D80 and gives
			// true.
			if( model == SdkModels.CP90DWSL )
			{
				return false;
			}

			if( this.MitsubishiRedModels.Contains(model) )
			{
				return false;
			}

			return GetFamilyPrinterModelBySdkPrinter( model ) != FamilyPrinterModel.Unknown;
		}
	}
}
