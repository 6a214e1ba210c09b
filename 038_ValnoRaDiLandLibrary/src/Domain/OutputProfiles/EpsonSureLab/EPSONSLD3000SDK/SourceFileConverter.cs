/*
 * Converts image files into raw pixel files for the printer. ConvertBitmapToEpson loads a GDI+
 * bitmap and redraws it in the requested pixel format when needed. It then turns the bitmap into a
 * frozen WPF BitmapSource through an in-memory BMP and writes it with RgbBitmapEncoder as
 * headerless RGB rows. ConvertToBitmapEpson loads the file with its embedded colour profile
 * ignored, converts it to Rgb24, deletes any existing target, and writes every pixel in one block.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;


namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
	/// <summary>
	/// ソースファイルを変換する
	/// </summary>
	public class SourceFileConverter
	{
		/// <summary>
		/// ビットマップをプリンタ用のファイルに変換する
		/// </summary>
		/// <param name="fileName">元になるビットマップファイル</param>
		/// <param name="destFileName">保存先ファイルパス</param>
		/// <param name="requiredPixelFormat">望まれるピクセルフォーマット</param>
		public static void ConvertBitmapToEpson(string fileName, string destFileName, System.Drawing.Imaging.PixelFormat requiredPixelFormat)
		{
			//ビットマップの取得
			System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(fileName);
			// The finally block disposes whichever bitmap is current, including the converted one
			// assigned below.
			try
			{
                if(bitmap.PixelFormat != requiredPixelFormat)
                {
                    //望まれるピクセルフォーマットに変換してから処理する。
                    System.Drawing.Bitmap convertbitmap = new System.Drawing.Bitmap(bitmap.Width, bitmap.Height, requiredPixelFormat);
                    // Copies the DPI so that the new bitmap keeps the source's physical size.
                    convertbitmap.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);

                    using (System.Drawing.Graphics imageGraphics = System.Drawing.Graphics.FromImage(convertbitmap))
                    {
                        // Width and height are passed explicitly so the image is drawn at its
                        // pixel size whatever the two bitmaps' DPI.
                        imageGraphics.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
                    }
                    // The original is disposed before the variable is reassigned, leaving only the
                    // converted bitmap for the finally block.
                    bitmap.Dispose();

                    bitmap = convertbitmap;
                }

				//ファイルに保存する
				using (FileStream fs = new FileStream(destFileName, FileMode.Create))
				{
					//エンコーダー
					RgbBitmapEncoder encoder = new RgbBitmapEncoder();

                    //フレーム追加
                    BitmapSource bmp = Imaging.CreateBitmapSourceFromBitmap(bitmap);
                    
                    encoder.Frames.Add(BitmapFrame.Create(bmp));

					// Setting DstWidth to the bitmap width makes each written row the full source
					// row.
					encoder.DstWidth = bitmap.Width;
					encoder.DstHeight = bitmap.Height;
					//エンコードと保存
					encoder.Save(fs);

					//一応、明示的に保存を試みる。
					fs.Close();

				}
			}
			finally
			{
				bitmap.Dispose();
			}
		}

		/// <summary>
		/// ビットマップイメージへ変換する
		/// </summary>
		/// <param name="sourceFile"></param>
		/// <param name="destFile"></param>
		public static void ConvertToBitmapEpson(string sourceFile, string destFile)
		{
			//画像ロード
			BitmapImage bitmap = ImagingUtils.GetBitmapImageWithOptions(sourceFile, BitmapCreateOptions.IgnoreColorProfile);

			//24ビットフォーマットへ変換する
 			BitmapSource bmp = new FormatConvertedBitmap(bitmap, PixelFormats.Rgb24, null, 0);

			//ファイルが存在した場合削除
			FileUtils.SafeDeleteFile(destFile);

			using (FileStream fs = File.Create(destFile))
			{
				//出力
				byte[] buf = new byte[bmp.PixelWidth * bmp.PixelHeight * 3];

				// The stride is width × 3 with no padding, so the file holds exactly width ×
				// height × 3 bytes; 1200 × 1800 pixels give 6,480,000 bytes.
				bmp.CopyPixels(buf, bmp.PixelWidth * 3, 0);

				//書き出し
				fs.Write(buf, 0, buf.Length);
			}
		}

		/// <summary>
		/// GDI+ のビットマップから WPF のビットマップを作成する
		/// </summary>
		private static class Imaging
		{
			/// <summary>
			/// アプリケーションの UI スレッド以外から呼ばれたか
			/// </summary>
			private static bool InvokeRequired
			{
				// Dispatcher.CurrentDispatcher returns the calling thread's dispatcher, creating
				// one if needed, so the property is true on any thread other than the
				// application's UI thread. Application.Current is null when no WPF Application
				// exists, and reading it then throws.
				get { return Dispatcher.CurrentDispatcher != Application.Current.Dispatcher; }
			}

			/// <summary>
			/// ビットマップから BitmapSource を作成する
			/// </summary>
			/// <param name="bitmap">元になるビットマップ</param>
			/// <returns>作成された BitmapSource または null</returns>
			public static BitmapSource CreateBitmapSourceFromBitmap(System.Drawing.Bitmap bitmap)
			{
				if (bitmap == null)
				{
					throw new ArgumentNullException("bitmap");
				}

				// Any failure, including the dispatcher check when no WPF Application exists, is
				// caught and turned into a null result.
				try
				{
					using (MemoryStream stream = new MemoryStream())
					{
						//BMP 形式でメモリに書き出す
						bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
						// Rewinds after Save so that the decoder reads the BMP from its start.
						stream.Seek(0, SeekOrigin.Begin);

						// Invoke blocks until the UI thread has built the bitmap, so the stream is
						// still open while it is read.
						if (InvokeRequired)
						{
							//UI スレッドで作成する
							return (BitmapSource)Application.Current.Dispatcher.Invoke(new Func<Stream, BitmapSource>(CreateBitmapSourceFromBitmap), DispatcherPriority.Normal, new object[] { stream });
						}

						return CreateBitmapSourceFromBitmap(stream);
					}
				}
				catch (Exception)
				{
					return null;
				}
			}

			/// <summary>
			/// ストリームから凍結済みの BitmapSource を作成する
			/// </summary>
			/// <param name="stream">画像のストリーム</param>
			/// <returns>作成された BitmapSource</returns>
			private static BitmapSource CreateBitmapSourceFromBitmap(Stream stream)
			{
				// OnLoad reads the whole stream during creation, which is needed because the
				// stream is disposed right after this returns. Single throws unless exactly one
				// frame is present.
				BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
				WriteableBitmap writeable = new WriteableBitmap(decoder.Frames.Single());
				// A frozen bitmap can be read from any thread, so a result made on the UI thread
				// can be used by the caller's thread.
				writeable.Freeze();
				return writeable;
			}
		}
	}
}
