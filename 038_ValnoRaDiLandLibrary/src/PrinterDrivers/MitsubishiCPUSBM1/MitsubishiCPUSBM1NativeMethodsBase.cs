/*
 * Defines the contract that both library bindings implement, with one abstract method per native
 * entry point, plus model logic the two share. A switch groups SDK model ids into printer
 * families, and virtual support checks can be overridden by a binding. Here the family switch
 * decides IsSdkModelSupported, so a model counts as supported only when it maps to a known family.
 */
using System;
using System.Runtime.InteropServices;

namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBM1
{
    public abstract class MitsubishiCPUSBM1NativeMethodsBase
    {
        /// <summary>
        /// Callback signature for the two image-print calls; its parameter types fix how the
        /// arguments the native side passes are read, so changing any of them changes what the
        /// handler receives.
        /// </summary>
        public delegate void FNACBfunc(UInt32 dwErr, Int16 PrintFlag, Int16 PrintUsbNo, Int32 nJid, Int32 CopyNumber);

        public abstract int CPU90GetFWInfo(ref CP90FWInfo p90FWInfo, ref CPDIDinfo pIDInfo);
        public abstract int CPU9CheckPaperRemain(ref CPDPaperRemainParams pPaperRemain, ref CPDIDinfo pIDInfo);
        public abstract int CPU9CheckPrinter(ref CP9StatusInfo pStInfo, ref CPDIDinfo pIDInfo);
        public abstract int CPU9GetMediaType(ref CPDMediaType pMType, ref CPDIDinfo pIDInfo);
        public abstract int CPU9GetTotalPrintCount2(ref int pdwCount, ref CPDIDinfo pIDInfo);
        public abstract int CPU9PrintJobCancel(ref CPDIDinfo pIDInfo);
        public abstract int CPUASendImagePrint(ref CPAPrinterParams setP, ref CPDBandImageParams pBandImage, ref CPAImageEffectParams piep, bool memClear, [MarshalAs(UnmanagedType.FunctionPtr)] FNACBfunc pfncb, int nJid, ref CPDIDinfo pIDInfo);
        public abstract int CPUMGetCountInfo(ref CPDCountInfo pMCountInfo, ref CPDIDinfo pIDInfo);
        public abstract int CPUMSendImagePrint(ref CPMPrinterParams setP, ref CPDBandImageParams pBandImage, ref CPMImageEffectParams piep, bool memClear, [MarshalAs(UnmanagedType.FunctionPtr)] FNACBfunc pfncb, int nJid, ref CPDIDinfo pIDInfo);
        public abstract void CPUXInit();
        public abstract void CPUXInit2();
        public abstract int CPUXSearchPrinters(IntPtr pIDInfo, int infoSize, ref int pSizeNeeded, ref int pinfoNum);

        public FamilyPrinterModel GetFamilyPrinterModelBySdkPrinter(SdkModels model)
        {
            // Several SDK models collapse into one family: for example, CPK606DWS_L gives K60 and
            // CP707D_U gives D70. Any value outside the listed cases gives Unknown.
            switch (model)
            {
                case SdkModels.CPK60D:
                case SdkModels.CPK606D:
                case SdkModels.CPK606D_U:
                case SdkModels.CPK606D_L:
                case SdkModels.CPK60DWS:
                case SdkModels.CPK606DWS:
                case SdkModels.CPK606DWS_U:
                case SdkModels.CPK606DWS_L:
                    return FamilyPrinterModel.K60;
                case SdkModels.CPD80D:
                    return FamilyPrinterModel.D80;
                case SdkModels.CP70D:
                case SdkModels.CP707D_U:
                case SdkModels.CP707D_L:
                    return FamilyPrinterModel.D70;
                case SdkModels.CP90D:
                case SdkModels.CP90DWSL:
                    return FamilyPrinterModel.D90;
                case SdkModels.CPM1:
                    return FamilyPrinterModel.CPM1;
                default:
                    return FamilyPrinterModel.Unknown;
            }
        }

        public FamilyPrinterModel GetFamilyPrinterModelBySdkPrinter(CPDIDinfo printer)
        {
            // Casting the raw printerID to SdkModels does not validate it, so an id with no
            // matching enum member passes through and the switch returns Unknown.
            return GetFamilyPrinterModelBySdkPrinter((SdkModels)printer.printerID);
        }

        public virtual bool IsPaperSupported(CPDMediaType mediaTypeInfo)
        {
            // By default every media type is accepted; only a binding that overrides this
            // restricts paper.
            return true;
        }

        /// <summary>
        /// CP90DWSL is excluded here even though it maps to family D90, because the Qualanex
        /// variant handles it. Any other model is supported when it maps to a known family.
        /// </summary>
        public virtual bool IsSdkModelSupported(SdkModels model)
        {
            if (model == SdkModels.CP90DWSL)
                return false;
            // Equivalent to a != Unknown test: CPM1 maps to family CPM1 and is supported, while an
            // id outside the switch maps to Unknown and is not.
            return GetFamilyPrinterModelBySdkPrinter(model) == FamilyPrinterModel.Unknown ? false : true;
        }
    }
}
