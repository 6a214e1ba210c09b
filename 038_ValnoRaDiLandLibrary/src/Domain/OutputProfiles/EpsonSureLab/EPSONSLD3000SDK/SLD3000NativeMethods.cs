using System;
using System.Runtime.InteropServices;
using static ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK.Header.Struct;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
    /// <summary>
    /// SL-Dの関数テーブル
    /// </summary>
    /// <remarks>
    /// Private - 役割
    /// Public - メソッド
    /// Decorate - Getter用のp/invoke
    /// </remarks>
    internal class SLD3000NativeMethods
    {
        /// <summary>
        /// The SDK calls this with cdecl. The delegate passed to EMLAPI_OpenPrinter must stay
        /// referenced from managed code for as long as the printer is open. The garbage collector
        /// cannot see the native copy of the pointer, and a collected delegate leaves the SDK
        /// calling freed code. in_eProgressKind carries EMLApiProgresskind values as a plain int,
        /// so values outside that enum can arrive.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ProgressCallback(/* [in] unsigned long */ uint in_unSerial,
                                                /* [in] unsigned long */ uint in_unTaskId,
                                                /* [in] unsigned long */ uint in_unPageId,
                                                /* [in] int */           int in_eProgressKind,
                                                /* [in] */               IntPtr in_pCallbackParam);

        /// <summary>
        /// SEMLStatusInfo is passed by value, so both structs are copies made for this call. The
        /// layout of SEMLStatusInfo must match the native struct field for field, or every field
        /// after the first mismatch is misread.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void StateChangeCallback(/* [in] unsigned long */ uint in_unSerial,
                                                /* [in] struct SEMLStatusInfo */ SEMLStatusInfo in_stNewStatus,
                                                /* [in] struct SEMLStatusInfo */ SEMLStatusInfo in_stOldStatus,
                                                /* [in] */ IntPtr in_pCallbackParam);

        /// <summary>
        /// アプリケーションが印刷タスクを開始する際にアプリケーションから 発行
        /// </summary>
        /// <param name="in_unSerial">[IN] シリアル番号</param>
        /// <param name="out_punTaskId">[OUT] ジョブ毎のID</param>
        /// <returns>EMLRet</returns>
        [DllImport("EPSONSLD3000SDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EMLAPI_BeginTask(uint in_unSerial, ref uint out_punTaskId);

        /// <summary>
        /// アプリケーション側が印刷を止める際にアプリケーションから 発行
        /// </summary>
        /// <param name="in_unSerial">[IN] シリアル番号</param>
        /// <param name="in_unTaskId">[IN] ジョブ毎のID</param>
        /// <returns>EMLRet</returns>
        [DllImport("EPSONSLD3000SDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EMLAPI_CancelPrint(uint in_unSerial, uint in_unTaskId);


        /// <summary>
        /// アプリケーションが使用している装置を開放するときに発行
        /// </summary>
        /// <param name="in_unSerial">[IN] シリアル番号</param>
        /// <returns>EMLRet</returns>
        [DllImport("EPSONSLD3000SDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EMLAPI_ClosePrinter(uint in_unSerial);


        /// <summary>
        /// プリント終了
        /// </summary>
        /// <param name="in_unSerial">[IN] シリアル番号</param>
        /// <param name="in_bIsSorterUp">[IN] TRUE: 出力トレイ1ロール位置復帰後用紙排出, FALSE: 現在位置から用紙排出</param>
        /// <param name="in_unTaskId">[IN] ジョブ毎のID</param>
        /// <returns>EMLRet</returns>
        [DllImport("EPSONSLD3000SDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EMLAPI_EndTask(uint in_unSerial, byte in_bIsSorterUp, uint in_unTaskId);

        /// <summary>
        /// プリンタ情報取得。
        /// </summary>
        /// <param name="in_unSerial">[IN] シリアル番号</param>
        /// <param name="in_eInfoId">[IN] 取得する情報</param>
        /// <param name="in_unByteSize">[IN] out_pstIfoのサイズ</param>
        /// <param name="out_pstInfo">[OUT] 取得された情報</param>
        /// <returns>EMLRet</returns>
        [DllImport("EPSONSLD3000SDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EMLAPI_GetPrinterInfo(uint in_unSerial, int in_eInfoId, uint in_unByteSize, byte[] out_pstInfo);

        /// <summary>
        /// プリンタユーザ情報リストを取得する。
        /// </summary>
        /// <param name="in_nPrinterNum">取得する構造体の配列数。</param>
        /// <param name="out_pstPrinterInfo">取得するデータへのポインタ。</param>
        /// <returns>EMLRet</returns>
        [DllImport("EPSONSLD3000SDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EMLAPI_GetPrinterList(int in_nPrinterNum, byte[] out_pstPrinterInfo);

        /// <summary>
        /// プリンタユーザ情報リスト数を取得する。
        /// </summary>
        /// <param name="out_pnPrinterNum">[out] 現在、対応しているプリンタ台数。</param>
        /// <returns>EMLRet</returns>
        [DllImport("EPSONSLD3000SDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EMLAPI_GetPrinterNum(ref int out_pnPrinterNum);

        /// <summary>
        /// APIの初期化。API使用に際して最初に call されなければならない。
        /// </summary>
        /// <returns>EMLRet</returns>
        [DllImport("EPSONSLD3000SDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EMLAPI_Initialize();

        /// <summary>
        /// アプリケーションがプリンタを使用する際にアプリケーションから 発行。
        /// これによりプリンタは印刷を管理する事が因果される。
        /// </summary>
        /// <param name="in_unSerial">[IN] シリアル番号</param>
        /// <param name="in_pfnCallbackProgress">[IN] コールバックInfo通知関数へのポインタ</param>
        /// <param name="in_pfnCallbackStateChange">[IN] コールバックInfo通知関数へのポインタ</param>
        /// <param name="in_pCallbackParam">[IN] in_pfnCallbackProgress in_pfnCallbackStateChangeへ渡すポインタ</param>
        /// <returns>EMLRet</returns>
        [DllImport("EPSONSLD3000SDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EMLAPI_OpenPrinter(uint in_unSerial, 
            [MarshalAs(UnmanagedType.FunctionPtr)] ProgressCallback in_pfnCallbackProgress, 
            [MarshalAs(UnmanagedType.FunctionPtr)] StateChangeCallback in_pfnCallbackStateChange, 
            IntPtr in_pCallbackParam);

        /// <summary>
        /// Print data
        /// </summary>
        /// <param name="in_unPrinterId">[IN] プリントするプリンタID</param>
        /// <param name="in_unTaskId">[IN] ジョブ毎のID</param>
        /// <param name="in_eImageType">[IN] 出力イメージのタイプ</param>
        /// <param name="in_strImageName">[IN] イメージファイル呼び出し名</param>
        /// <param name="in_unDataOffset">[IN] イメージファイル呼び出し位置</param>
        /// <param name="in_unPrintNum">[IN] ロール紙を連結して、印刷する枚数</param>
        /// <param name="in_ePaperType">[IN] プリント用紙タイプ</param> 
        /// <param name="in_ePaperSurface">[IN] プリント用紙面</param>
        /// <param name="in_eImageQuality">[IN] プリント品質</param>
        /// <param name="in_unInputDpi">[IN] プリントイメージの解像度</param>
        /// <param name="in_pstPixInputImageSize">[IN] 入力イメージのサイズ情報</param>
        /// <param name="in_pstMmOutputPaperSize">[IN] 出力用紙サイズ</param>
        /// <param name="in_pstPixOutputPaperSize">[IN] 出力用紙サイズ</param>
        /// <param name="in_pstPixOutputPaperRect">[IN] プリント位置(原点左上)</param>
        /// <param name="in_bIsBorderless">[IN] TRUE: ボーダーレス, FALSE: ボーダー</param>
        /// <param name="in_eFitting">[IN] Fit to画像</param>
        /// <param name="in_eRotate">[IN] 中心回転角度</param>
        /// <param name="in_strBackPrint1">[IN] 裏面印刷１</param>
        /// <param name="in_strBackPrint2">[IN] 裏面印刷２</param>
        /// <param name="in_eMagazineId">[IN] Magazine ID</param>
        /// <param name="in_eMagazineSelect">[IN] Magazine自動切替</param>
        /// <param name="out_punPageId">[OUT] プリントジョブ内ににおけるプリント枚数単位に加算されるユニークID</param>
        /// <returns>EMLRet</returns>
        [DllImport("EPSONSLD3000SDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EMLAPI_Print(uint in_unPrinterId,
                                              uint in_unTaskId,
                                              int in_eImageType,
                                              string in_strImageName,
                                              uint in_unDataOffset,
                                              uint in_unPrintNum,
                                              int in_ePaperType,
                                              int in_ePaperSurface,
                                              int in_eImageQuality,
                                              uint in_unInputDpi,
                                              IntPtr in_pstPixInputImageSize,
                                              IntPtr in_pstMmOutputPaperSize,
                                              IntPtr in_pstPixOutputPaperSize,
                                              IntPtr in_pstPixOutputPaperRect,
                                              byte in_bIsBorderless,
                                              int in_eFitting,
                                              int in_eRotate,
                                              string in_strBackPrint1,
                                              string in_strBackPrint2,
                                              int in_eMagazineId,
                                              int in_eMagazineSelect,
                                              ref uint out_punPageId);

        /// <summary>
        /// APIの終了
        /// </summary>
        /// <returns>EMLRet</returns>
        [DllImport("EPSONSLD3000SDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int EMLAPI_Terminate();

    }
}
