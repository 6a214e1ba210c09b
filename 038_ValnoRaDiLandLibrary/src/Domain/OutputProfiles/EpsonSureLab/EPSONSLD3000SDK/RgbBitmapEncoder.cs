/*
 * Writes one bitmap frame to a stream as raw 24-bit RGB pixel rows, top row first, with no file
 * header. Save converts the frame to Rgb24, copies it one row at a time into a reused buffer, and
 * writes DstWidth pixels per row. Each row goes through Try2Times, which forces a garbage
 * collection after a failure and retries once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
	/// <summary>
	/// 24 ビットBMPエンコーダ
	/// <para>.Net 4.0 の BmpBitmapEncoder では24ビットビットマップの出力ができない。</para>
	/// <para>回避策。フォルダーの透かし画像を記録する為のフォルダー記述ファイルが24ビットビットマップのみ受け付ける為</para>
	/// </summary>
	public sealed class RgbBitmapEncoder
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public RgbBitmapEncoder()
		{
			// Callers add exactly one frame before calling Save.
			this.Frames = new List<BitmapFrame>();
		}

		/// <summary>
		/// 出力する高さ(Pixel)
		/// </summary>
		public int DstHeight { get; set; }

		/// <summary>
		/// 出力する幅(Pixel)
		/// </summary>
		public int DstWidth { get; set; }

		/// <summary>
		/// 出力するビットマップの一覧
		/// </summary>
		public IList<BitmapFrame> Frames { get; private set; }

		/// <summary>
		/// プリントカラープロファイル
		/// </summary>
		public ColorContext PrintColorContext { get; set; }

		/// <summary>
		/// ビットマップストリームへの保存
		/// </summary>
		/// <param name="in_stream">保存先ストリーム</param>
		public void Save(Stream in_stream)
		{
			//フレーム
			if (this.Frames.Count != 1)
			{
				// Zero frames or several frames are rejected; only a single frame can be written.
				throw new NotSupportedException();
			}
			FormatConvertedBitmap bitmap = new FormatConvertedBitmap(this.Frames.First(), PixelFormats.Rgb24, null, 0);
			int srcWidth = bitmap.PixelWidth;
			int srcHeight = bitmap.PixelHeight;
			int dstWidth = this.DstWidth;
			int dstHeight = this.DstHeight;

			TryMethod proc = null;

			// A one-pixel-high rectangle whose Y the loop advances and the delegate reads on every
			// call.
			Int32Rect rc = new Int32Rect(0, 0, srcWidth, 1);
			// Rows are packed at 3 bytes per pixel with no padding, so a 100-pixel row uses 300
			// bytes.
			byte[] dst_buf = new byte[srcWidth * 3];

			for(rc.Y = 0; rc.Y < srcHeight; rc.Y++)
			{
				// The anonymous method captures rc, dst_buf and the other locals by reference. One
				// delegate therefore serves every row and sees the current rc.Y each time.
				if (proc == null)
				{
					proc = delegate {
						bitmap.CopyPixels(rc, dst_buf, srcWidth * 3, 0);
						// DstWidth must not exceed the source width; otherwise the count runs past
						// the buffer length and Write throws.
						in_stream.Write(dst_buf, 0, dstWidth * 3);
					};
				}

				Try2Times(proc);
			}

			//~フレーム
		}

		/// <summary>
		/// 2回までメソッドを実行する
		/// </summary>
		/// <param name="in_method">実行するメソッド</param>
		private void Try2Times(TryMethod in_method)
		{
			const int TryMax = 2;
			int trycount = TryMax;

			while (trycount > 0)
			{
				try
				{
					//メソッドを実行する
					in_method();
					//正常に実行出来たら2回まで実行しない
					break;
				}
				catch (Exception)
				{
					//回収できるリソースを回収する
					System.GC.Collect();
					//ファイナライズ中の処理が完了するまで待つ
					System.GC.WaitForPendingFinalizers();
					//回収できるリソースが無いかを確認する
					System.GC.Collect();
					//カウンター
					trycount--;
					// The second failure rethrows the original exception with its stack trace.
					if (trycount <= 0)
					{
						//2回実行したら、エラー終了する。
						throw;
					}
				}
			}
		}

		/// <summary>
		/// 無引数メソッドのデリゲート型
		/// </summary>
		private delegate void TryMethod();

	}
}
