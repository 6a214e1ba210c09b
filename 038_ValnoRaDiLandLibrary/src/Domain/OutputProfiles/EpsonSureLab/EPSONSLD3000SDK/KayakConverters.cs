/*
 * Maps between the application's WPF values and the SL-D3000 native structures. Application
 * millimetre sizes are scaled down by RATIO, and WPF Rect and Size values are rounded into integer
 * SEML structures. Native printer, media, progress, status and paper-source records become
 * DeviceInfo, SupportedInfo, PrintingInfo, PrintingProgress, PrinterStatus and PaperInfo values.
 * Several methods take an object and cast it to the expected struct, so callers must pass the
 * boxed struct produced by the native read, for example by Converters.Data.ByteToStructure. Pixel
 * offsets are turned into millimetres with Converters.Units at the device resolution.
 */
using System;
using System.Linq;
using System.Windows;
using Header.EmlApi;
using static ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK.Header.Struct;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
	/// <summary>
	/// Kayak固有データから変換
	/// </summary>
	internal static class KayakConverters
	{
        /// <summary>
        /// アプリケーション用mm値とシステム用mm値の比率
        /// </summary>
        public static readonly decimal RATIO = 10m;

        /// <summary>
        /// アプリケーション用mm値からシステム用mm値へ変換
        /// </summary>
        /// <param name="in_appSize">アプリケーション用mm値</param>
        /// <returns>in_appSize / RATIOで変換されたmm値</returns>
        /// <remarks>変換の詳細については設計書の０章を参照</remarks> 
        public static System.Windows.Size AppMmSizeToSysMmSize(Size in_appSize)
        {
            // Each dimension is divided by RATIO (10), so an application size of 1520 × 1020
            // becomes 152 × 102.
            return new Size()
            {
                Width = (Double)(in_appSize.Width / (Double)RATIO),
                Height = (Double)(in_appSize.Height / (Double)RATIO)
            };
        }

        /// <summary>
        /// ＷＰＦ情報をＳＥＭＬ構造体に変換する
        /// </summary>
        /// <param name="in_Rect"></param>
        /// <returns></returns>
        public static SEMLRect RectToSEMLRect(Rect in_Rect)
        {
            // Math.Round uses round-half-to-even by default, so 2.5 becomes 2 and 3.5 becomes 4.
            // Each edge is rounded on its own, so the resulting width can differ by one from the
            // rounded Rect width.
            return new SEMLRect()
                {
                    nLeft = (int)Math.Round(in_Rect.Left),
                    nTop = (int)Math.Round(in_Rect.Top),
                    nRight = (int)Math.Round(in_Rect.Right),
                    nBottom = (int)Math.Round(in_Rect.Bottom)
                };
        }

        /// <summary>
        /// ＷＰＦ情報をＳＥＭＬ構造体に変換する
        /// </summary>
        /// <param name="in_Size"></param>
        /// <returns></returns>
        public static SEMLSize SizeToSEMLSize(Size in_Size)
        {
            // Uses the same half-to-even rounding as RectToSEMLRect.
            return new SEMLSize()
            {
                nWidth = (int)Math.Round(in_Size.Width),
                nHeight = (int)Math.Round(in_Size.Height)
            };
        }

        /// <summary>
        /// システム値での対応プリント面サイズをx10したアプリケーション値への変換
        /// </summary>
        /// <param name="in_MediaProperty">システムから返されたメディアプロパティ</param>
        /// <param name="in_Papers">選択されたマガジン用紙定義一覧</param>
        /// <returns>対応プリント面のアプリケーション値パラメータ配列</returns>
        /// <remarks>変換の詳細については設計書の０章を参照</remarks>
        public static SupportedInfo[] SysMediaPropertyToAppSupportedInfo(object in_MediaProperty, PaperDef[] in_Papers)
        {
            // The object must be a boxed SEMLLEDMediaProperty, or the cast throws
            // InvalidCastException. Entries whose ePaperKind is -2 are dropped. Each remaining
            // entry becomes a SupportedInfo whose Quality ORs Normal and High according to the
            // eSupprotInfo bits (neither bit gives Undefined), and whose BackPrint is true when
            // the back-print bit is set.
            SEMLMediaProperty[] In_MediaProperty = ((SEMLLEDMediaProperty)in_MediaProperty).stMediaProperty;

            //一覧を作って返す
            var ret = In_MediaProperty
                //PaperByIDは重複エントリが未対応の場合があるサイズ指定にnullを返すので、その場合はnullを返すことにして除外
                .Where(p1 => p1.ePaperKind != -2)
                .Select(p2 => new SupportedInfo()
                {
                   //プリント面のシステム値を読み取る
                   SysSurface = p2.ePaperKind,
                   //プリント品質の情報を SEMLMediaPropertyのセットをEnum型として単純に格納する
                   Quality = (((p2.eSupprotInfo & (long)Header.Enum.EMLMediaSupport.EMLMediaSupport_NormalQuality) != 0) ? PrintQuality.Normal : PrintQuality.Undefined) |
                        (((p2.eSupprotInfo & (long)Header.Enum.EMLMediaSupport.EMLMediaSupport_HighQuality) != 0) ? PrintQuality.High : PrintQuality.Undefined),
                    //対応裏面印刷情報を bool型として変換し格納する
                   BackPrint = ((p2.eSupprotInfo & (long)Header.Enum.EMLMediaSupport.EMLMediaSupport_BackPrint) != 0)
                }
                //このプリント面内でprintqualityが同じ物はSEMLMediaPropertyに存在してuBack_print_kindが異なるエントリが存在するので、どちらか一方を捨てる
                )
                .ToLookup(p3 => p3.AppSurface)
                .Select(p4 => p4.FirstOrDefault())
                .OrderBy(p5 => p5.AppSurface)
                .ToArray();

            // Entries are grouped by AppSurface and only the first of each group is kept, so when
            // two entries share a surface the later one's Quality and BackPrint are discarded. The
            // result is sorted by ascending AppSurface.
            return ret;
        }

        /// <summary>
        /// システム値をアプリケーション値にプリンタ情報を変換する
        /// </summary>
        /// <param name="in_sysPrinterInfo">システム値のプリンタ情報</param>
        /// <param name="in_sysResolution">SL-D3000本体の解像度</param>
        /// <returns>プリンタ情報</returns>
        public static DeviceInfo SysPrinterInfoToAppPrinterInfo(object in_sysPrinterInfo, long in_sysResolution)
        {
            // An unboxing cast: anything other than a boxed SEMLPrinterInfo throws
            // InvalidCastException.
            SEMLPrinterInfo In_sysPrinterInfo = (SEMLPrinterInfo)in_sysPrinterInfo;

            // The native offset rectangle is in device pixels. Packing it into a Thickness lets
            // PixToMM convert all four edges at in_sysResolution; an offset of 36 px at 360 dpi
            // becomes 2.54 mm.
            Thickness tmp = new Thickness((double)In_sysPrinterInfo.stOffsetRect.nLeft, (double)In_sysPrinterInfo.stOffsetRect.nTop,
                (double)In_sysPrinterInfo.stOffsetRect.nRight, (double)In_sysPrinterInfo.stOffsetRect.nBottom);

            // The other fields are copied unchanged. Only InstalledDate is converted, from a
            // seconds count to local time, and mmSpillover, from pixels to millimetres.
            return new DeviceInfo()
            {
                ID = In_sysPrinterInfo.nPrinterID,
                Name = In_sysPrinterInfo.strName,
                UsbPortName = In_sysPrinterInfo.strUsbPortName,
                PrinterSerial = In_sysPrinterInfo.strPrinterSerial,
                DriverName = In_sysPrinterInfo.strDriverName,
                PaperMaxLength = In_sysPrinterInfo.nPaperMaxLength,
                PaperMinLength = In_sysPrinterInfo.nPaperMinLength,
                PaperMaxWidth = In_sysPrinterInfo.nPaperMaxWidth,
                PaperMinWidth = In_sysPrinterInfo.nPaperMinWidth,
                InstalledDate = Converters.Types.TimetToDateTime(In_sysPrinterInfo.stInstalledDate),
                IP = In_sysPrinterInfo.nIP,
                ModelName = In_sysPrinterInfo.strModelName,
                mmSpillover = Converters.Units.PixToMM(tmp, in_sysResolution)
            };
        }

        /// <summary>
        /// プリントデータの変換
        /// </summary>
        /// <param name="in_sysInfo">プリントデータ(SD形式)</param>
        /// <returns>プリントデータ(アプリ形式)</returns>
        public static PrintingInfo SysPrintInfoToAppPrintInfo(object in_sysInfo)
        {
            // The same unboxing rule as the other object-typed converters.
            SEMLPrintProgressInfo In_sysInfo = (SEMLPrintProgressInfo)in_sysInfo;

            // ReceivedCount and ReceivedImageCount are both taken from nReceivedImageCount.
            return new PrintingInfo()
            {
                ReceivedCount = In_sysInfo.nReceivedImageCount,
                PrintedPage = In_sysInfo.nPrintedPage,
                ReceivedImageCount = In_sysInfo.nReceivedImageCount,
                SentImageCount = In_sysInfo.nSentImageCount,
                PrintedImageName = In_sysInfo.strPrintedImageName,
                ProductID = In_sysInfo.strProductID
            };
        }

        /// <summary>
        /// プログレス通知のＳＤ形式を、アプリ形式のプログレス通知形式へ変換する
        /// </summary>
        /// <param name="in_eProgressKind">プログレス通知のＳＤ形式</param>
        /// <returns>プログレス通知のアプリ形式</returns>
        public static PrintingProgress SysProgressToAppProgress(int in_eProgressKind)
        {
            // Native codes 0, 1, 3, 4, 6, 7 and 9 map one to one. Any other value, such as 2, 5 or
            // 8, becomes Unknown instead of throwing.
            switch (in_eProgressKind)
            {
                case (int)EMLApiProgresskind.SENT_PAGE: return PrintingProgress.SentPage;
                case (int)EMLApiProgresskind.PRINTED_PAGE: return PrintingProgress.PrintedPage;
                case (int)EMLApiProgresskind.PRINTED_TASK: return PrintingProgress.PrintedTask;
                case (int)EMLApiProgresskind.CANCELED_PAGE: return PrintingProgress.CanceledPage;
                case (int)EMLApiProgresskind.CANCELED_TASK: return PrintingProgress.CanceledTask;
                case (int)EMLApiProgresskind.ABORT_PAGE: return PrintingProgress.AbortPage;
                case (int)EMLApiProgresskind.ABORT_TASK: return PrintingProgress.AbortTask;

                default: return PrintingProgress.Unknown;
            }
        }

        /// <summary>
        /// SDからの印刷ステータスをKayakのプリンタステータスに変換する
        /// </summary>
        /// <param name="in_status"></param>
        /// <returns></returns>
        public static PrinterStatus SysStatusToAppStatus(uint in_status)
        {
            // The checks run in priority order and the first match wins. A status of 0, or one
            // with the offline bit, is OffLine before anything else; then come event, maintenance,
            // busy, ready and printing. A word with both the Printable and Printing bits set
            // therefore reports Ready, and moving a branch changes the result for such combined
            // words.
            if (in_status == (UInt32)0 ||
                (in_status & (UInt32)Header.Enum.EMLPrinterState.EMLPrinterState_OffLine) != (uint)0)
            {
                return PrinterStatus.OffLine;
            }
            else if ((in_status & (UInt32)Header.Enum.EMLPrinterState.EMLPrinterState_EventOccurs) != (uint)0)
            {
                return PrinterStatus.EventOccurs;
            }
            else if ((in_status & (UInt32)Header.Enum.EMLPrinterState.EMLPrinterState_Maintaining) != (uint)0)
            {
                return PrinterStatus.Maintaining;
            }
            else if ((in_status & (UInt32)Header.Enum.EMLPrinterState.EMLPrinterState_StartingWork) != (uint)0 ||      //プリンタ動作中
                     (in_status & (UInt32)Header.Enum.EMLPrinterState.EMLPrinterState_WaitingStartWork) != (uint)0)        //応答待ち中
            {
                return PrinterStatus.Busy;
            }
            else if ((in_status & (UInt32)Header.Enum.EMLPrinterState.EMLPrinterState_Printable) != (uint)0)
            {
                return PrinterStatus.Ready;
            }
            else if ((in_status & (UInt32)Header.Enum.EMLPrinterState.EMLPrinterState_ReceivingData) != (uint)0 ||     //画像送信中
                     (in_status & (UInt32)Header.Enum.EMLPrinterState.EMLPrinterState_Printing) != (uint)0 ||    //プリント開始済）
                     (in_status & (UInt32)Header.Enum.EMLPrinterState.EMLPrinterState_ClosingWork) != (uint)0 ||     // プリント終了処理中
                     (in_status & (UInt32)Header.Enum.EMLPrinterState.EMLPrinterState_ForcePrinting) != (uint)0)
            {
                return PrinterStatus.Printing;
            }

            // Reached when none of the tested bits is set.
            return PrinterStatus.Unknown;
        }

		/// <summary>
		/// ユーザ情報配列
		/// </summary>
		/// <param name="in_sysInfo"></param>
		/// <returns></returns>
		public static PaperInfo[] SysPaperInfoToAppPaperInfo(SEMLPaperSourceInfo[] in_sysInfo, PaperDef[] in_Papers)
		{
			// Converts element by element in order, and a null array makes ConvertAll throw
			// ArgumentNullException. The native paper width is divided by RATIO and truncated by
			// the int cast, so 1524 becomes 152. An odd ePaperSourceNo gives Front and an even one
			// gives Rear, so 1 gives Front and 2 gives Rear.
			return Array.ConvertAll<SEMLPaperSourceInfo, PaperInfo>(in_sysInfo,
				p1 => new PaperInfo()
				{
					MagazineID = p1.stSetMagazine.eID,
					Type = p1.stSetMagazine.nPaperType,
					Surface = SL_D3000Def.GetSurfaceFromSysID(p1.stSetMagazine.ePaperKind), //プレミアムロールラスター、ジービックス裏打ち紙は（光沢やマット面と違う）値が来る事に注意
					MmWidth = (int)((Decimal)p1.stSetMagazine.nPaperWidth / RATIO),
					Source = (p1.ePaperSourceNo & 1) != 0 ? PaperSource.Front : PaperSource.Rear,
					InitialPaperRemain = p1.stSetMagazine.nInitialPaperRemain,
					PaperRemain = p1.stSetMagazine.nPaperRemain,
					UsedPaperLength = p1.stSetMagazine.nUsedPaperLength,
					PaperMaxLength = p1.stSetMagazine.nPaperMaxLength,
					PaperMinLength = p1.stSetMagazine.nPaperMinLength,
					PaperMaxWidth = p1.stSetMagazine.nPaperMaxWidth,
					PaperMinWidth = p1.stSetMagazine.nPaperMinWidth
				});
		}
	}
}
