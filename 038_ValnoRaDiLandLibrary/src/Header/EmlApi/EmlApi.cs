namespace Header.EmlApi
{
	/// <summary>
	/// デバイス印刷プログレス情報通知（ファイル転送進行度情報）
	/// </summary>
	public enum EMLApiProgresskind
	{
		/// <summary>
		/// 送信完了印刷
		/// </summary>
		SENT_PAGE = 0,

		/// <summary>
		/// ページ印刷完了
		/// </summary>
		PRINTED_PAGE = 1,

		/// <summary>
		/// プリント完了印刷
		/// </summary>
		PRINTED_TASK = 3,

		/// <summary>
		/// プリントキャンセル開始（ページ）
		/// </summary>
		CANCELED_PAGE = 4,

		/// <summary>
		/// プリントキャンセル開始（ジョブ）
		/// </summary>
		CANCELED_TASK = 6,

		/// <summary>
		/// 印画紙排出開始（ページ）
		/// </summary>
		ABORT_PAGE = 7,

		/// <summary>
		/// 印画紙排出開始（ジョブ）
		/// </summary>
		ABORT_TASK = 9,
	}
	/// <summary>
	/// プリント終了時の状態指定
	/// </summary>
	public enum EMLApiPrintendstatus
	{
		/// <summary>
		/// プリント完了印刷
		/// </summary>
		PRINTED_COMPLETE = 1,
		/// <summary>
		/// 印画紙カット
		/// </summary>
		SHEET_CUTTING = 3,
	}
	/// <summary>
	/// プリント用紙の面設定
	/// </summary>
	public enum EMLApiPaperkind
	{
		/// <summary>
		/// 光沢面
		/// </summary>
		GLOSSY = 0,

		/// <summary>
		/// マット面
		/// </summary>
		MATTE = 1,
	}
	/// <summary>
	/// 画質設定
	/// </summary>
	public enum EMLApiPrintquality
	{
		/// <summary>
		/// 標準
		/// </summary>
		NORMAL = 2,

		/// <summary>
		/// 高画質
		/// </summary>
		HIGH = 3,
	}
	/// <summary>
	/// 画像タイプ
	/// </summary>
	public enum EMLApiImageType
	{
		/// <summary>
		/// JPEG
		/// </summary>
		JPEG = 5,

		/// <summary>
		/// BMP(16 Bit/Pixel)
		/// </summary>
		IMAGE_560_16BIT = 10,
	}
	/// <summary>
	/// ロール紙を連結して、印刷する枚数
	/// </summary>
	public enum EMLApiPrintnumber
	{
		/// <summary>
		/// 1枚
		/// </summary>
		PRNNUM_1 = 1,

		/// <summary>
		/// 2枚
		/// </summary>
		PRNNUM_2 = 2,

		/// <summary>
		/// 3枚
		/// </summary>
		PRNNUM_3 = 3,

		/// <summary>
		/// 4枚
		/// </summary>
		PRNNUM_4 = 4,

		/// <summary>
		/// 5枚
		/// </summary>
		PRNNUM_5 = 5,

		/// <summary>
		/// 6枚
		/// </summary>
		PRNNUM_6 = 6,

		/// <summary>
		/// 7枚
		/// </summary>
		PRNNUM_7 = 7,

		/// <summary>
		/// 8枚
		/// </summary>
		PRNNUM_8 = 8,

		/// <summary>
		/// 9枚
		/// </summary>
		PRNNUM_9 = 9,

		/// <summary>
		/// 10枚
		/// </summary>
		PRNNUM_10 = 10,

	}


}
