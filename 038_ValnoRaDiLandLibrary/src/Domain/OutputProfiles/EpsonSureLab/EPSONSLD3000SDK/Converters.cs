/*
 * Helpers for the SL-D3000 code. Data.ByteToStructure reads one marshalled structure out of a byte
 * buffer filled by a native call. Types converts a native seconds count into a local DateTime.
 * Units converts millimetres to device pixels and back at a given resolution, converts points to
 * pixels, and turns relative paths into absolute ones. Every double, Size and Thickness overload
 * in Units sends each component through the decimal overload, so the arithmetic happens in decimal
 * in one place and is then cast back to double.
 */
using System;
using static ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK.Header.Struct;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
	/// <summary>
	/// EPSON-LDを操作して印刷するための通信用クラス
	/// <para></para>
	/// </summary>
	internal static class Converters
	{
        /// <summary>
        /// データ変換
        /// </summary>
        public static class Data
        {
            /// <summary>
            /// バイト配列から構造体を取得する
            /// </summary>
            /// <param name="in_bytes">取得元のバイト配列</param>
            /// <param name="in_structType">取得する構造体の型</param>
            /// <param name="in_index">取得する構造体のインデックス</param>
            /// <returns>構造体または null</returns>
            public static object ByteToStructure(byte[] in_bytes, Type in_structType, int in_index)
            {
                object ret = null;
                // Starts as the default handle so that if Alloc itself throws, IsAllocated is
                // false in the catch and nothing is freed.
                System.Runtime.InteropServices.GCHandle handle = default(System.Runtime.InteropServices.GCHandle);

                try
                {
                    // Pinning stops the garbage collector from moving the array while a raw
                    // address into it is in use.
                    handle = 
                        System.Runtime.InteropServices.GCHandle.Alloc(in_bytes, System.Runtime.InteropServices.GCHandleType.Pinned);

                    // The structure's address is the array start plus in_index whole structure
                    // sizes, computed in Int64; a 40-byte structure at index 2 starts 80 bytes in.
                    // Callers keep in_index so that the whole structure lies inside in_bytes.
                    System.IntPtr ptr = new System.IntPtr(handle.AddrOfPinnedObject().ToInt64() + in_index * System.Runtime.InteropServices.Marshal.SizeOf(in_structType));

                    // PtrToStructure builds a new managed object from the bytes, so the result no
                    // longer depends on the pinned buffer and the pin can be released next.
                    ret = System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, in_structType);
                    handle.Free();
                }
                catch(Exception)
                {
                    // Any exception from pinning, sizing or marshalling ends here. The pin is
                    // released if it is still held and null is returned, so callers check for null
                    // instead of catching.
                    if (handle.IsAllocated)
                    {
                        handle.Free();
                    }
                    return null;
                }

                return ret;
            }
        }
		/// <summary>
		/// ・型変換クラス
		/// </summary>
		public static class Types
		{
            /// <summary>
            /// 時間の型にDateTimeに変換する。
            /// </summary>
            /// <param name="in_time_t"></param>
            /// <returns></returns>
            public static DateTime TimetToDateTime(Int64 in_time_t)
            {
                // The Kind is Unspecified here, and ToLocalTime treats Unspecified as UTC. The
                // count is therefore read as seconds since the Unix epoch in UTC and shifted to
                // the machine's time zone; 86400 gives one day after the epoch, in local time.
                System.DateTime utc = new System.DateTime(1970, 1, 1);

                return utc.AddSeconds((double)in_time_t).ToLocalTime();
            }
		}

		/// <summary>
		/// ・単位変換クラス
		/// </summary>
		public static class Units
		{
			/// <summary>
			/// 1インチ当たりのmm数
			/// </summary>
			private static readonly decimal INCH_PER_MM = 25.4m;

			/// <summary>
			/// 1mmの単位
			/// </summary>
			private static readonly decimal MM_UNIT = 1M;

			/// <summary>
			/// 1ptの単位
			/// </summary>
			private static readonly decimal PX_PER_PT = (20.0m / 15.0m);


			/////////////////////////////////////////////////////

			/// <summary>
			/// プリンタと印刷のMMの変換
			/// </summary>
			/// <param name="in_mm">mm単位</param>
			/// <param name="in_resolution">開発する機器の解像度</param>
			/// <returns>ピクセル値</returns>
			public static decimal MMToPix(decimal in_mm, long in_resolution)
			{
				// Pixels = mm × resolution ÷ 25.4, with no rounding. 25.4 mm at 360 dpi gives 360
				// px, and 10 mm at 360 dpi gives about 141.73 px.
				return in_mm * in_resolution / INCH_PER_MM;
			}

			/// <summary>
			/// プリンタと印刷のMMの変換
			/// </summary>
			/// <param name="in_mm">mm単位</param>
			/// <param name="in_resolution">開発する機器の解像度</param>
			/// <returns>ピクセル値</returns>
			public static double MMToPix(double in_mm, long in_resolution)
			{
				// The cast from double to decimal throws OverflowException for NaN, infinity or
				// values outside the decimal range; the decimal result is cast back to double.
				return (double)MMToPix((decimal)in_mm, in_resolution);
			}

			/// <summary>
			/// プリンタと印刷のMMの変換
			/// </summary>
			/// <param name="in_mm">mm単位</param>
			/// <param name="in_resolution">開発する機器の解像度</param>
			/// <returns>ピクセル値</returns>
			public static System.Windows.Size MMToPix(System.Windows.Size in_mm, long in_resolution)
			{
				return new System.Windows.Size(MMToPix(in_mm.Width, in_resolution),
												MMToPix(in_mm.Height, in_resolution));
			}

			/// <summary>
			/// プリンタと印刷のMMの変換
			/// </summary>
			/// <param name="in_mm"></param>
			/// <param name="in_resolution"></param>
			/// <returns></returns>
			public static System.Windows.Thickness MMToPix(System.Windows.Thickness in_mm, long in_resolution)
			{
				// Each edge is converted on its own at the same resolution, in the Left, Top,
				// Right, Bottom order that Thickness expects.
				return new System.Windows.Thickness(MMToPix(in_mm.Left, in_resolution),
													MMToPix(in_mm.Top, in_resolution),
													MMToPix(in_mm.Right, in_resolution),
													MMToPix(in_mm.Bottom, in_resolution));
			}

			/// <summary>
			/// プリンタと印刷のMMの変換
			/// </summary>
			/// <param name="in_pixel">ピクセル値</param>
			/// <param name="in_resolution">開発する機器の解像度</param>
			/// <returns>mm単位</returns>
			public static decimal PixToMM(decimal in_pixel, long in_resolution)
			{
				// Millimetres = pixels × 25.4 ÷ resolution, the inverse of MMToPix; 360 px at 360
				// dpi gives 25.4 mm. A resolution of 0 makes the decimal division throw
				// DivideByZeroException.
				return in_pixel * INCH_PER_MM / in_resolution;
			}

			/// <summary>
			/// プリンタと印刷のMMの変換
			/// </summary>
			/// <param name="in_pixel">ピクセル値</param>
			/// <param name="in_resolution">開発する機器の解像度</param>
			/// <returns>mm単位</returns>
			public static double PixToMM(double in_pixel, long in_resolution)
			{
				// The same decimal round trip as the double MMToPix, with the same
				// OverflowException cases.
				return (double)PixToMM((decimal)in_pixel, in_resolution);
			}

			/// <summary>
			/// プリンタと印刷のMMの変換
			/// </summary>
			/// <param name="in_pixel">ピクセル値</param>
			/// <param name="in_resolution">開発する機器の解像度</param>
			/// <returns>mm単位</returns>
			public static System.Windows.Size PixToMM(System.Windows.Size in_pixel, long in_resolution)
			{
				return new System.Windows.Size(PixToMM(in_pixel.Width, in_resolution),
												PixToMM(in_pixel.Height, in_resolution));
			}

			/// <summary>
			/// プリンタと印刷のMMの変換
			/// </summary>
			/// <param name="in_mm"></param>
			/// <param name="in_resolution"></param>
			/// <returns></returns>
			public static System.Windows.Thickness PixToMM(System.Windows.Thickness in_mm, long in_resolution)
			{
				// KayakConverters uses this to turn the printer's pixel offset rectangle into
				// millimetre margins.
				return new System.Windows.Thickness(PixToMM(in_mm.Left, in_resolution),
													PixToMM(in_mm.Top, in_resolution),
													PixToMM(in_mm.Right, in_resolution),
													PixToMM(in_mm.Bottom, in_resolution));
			}

			/// <summary>
			/// ポイントをピクセルに変換する
			/// </summary>
			/// <param name="in_pt"></param>
			/// <returns></returns>
			public static double PtToPx(double in_pt)
			{
				// PX_PER_PT is 20/15, or 4/3 pixels per point, so 12 pt gives 16 px and 9 pt gives
				// 12 px.
				return (double)((decimal)in_pt * PX_PER_PT);
			}

			/// <summary>
			/// 相対パスから絶対パスへ (ファイルの存在確認は行われない)
			/// <para>\で始まるパスは{ドライブ}:\の絶対パスに変換</para> 
			/// <para>C:などWindowsのドライブレターで始まるパスはそのまま</para>
			/// <para>ディレクトリ指定が無い場合は現在のディレクトリを起点とする絶対パスに変換</para>
			/// <para>それ以外は指定ディレクトリを起点とする絶対パスに変換</para>
			/// </summary>
			/// <param name="in_relative">相対パス</param>
			/// <param name="in_dir">ディレクトリ</param>
			/// <returns></returns>
			public static string RelativeToAbsolutePath(string in_relative, string in_dir = "")
			{
				string ret = string.Empty;

				// IsPathRooted is true for paths that start with a separator or a drive letter,
				// such as "\data\a.bmp" or "C:\a.bmp". Such paths are returned unchanged.
				if (System.IO.Path.IsPathRooted(in_relative)) //絶対パスの場合変換（\で始まるパスは{ドライブ}:\で始まる）
				{
					ret = in_relative;
				}
				else if (string.IsNullOrEmpty(in_dir))
				{ //ディレクトリ指定が無い場合
					// With no base directory, GetFullPath resolves against the process's current
					// directory, which can change at run time.
					ret = System.IO.Path.GetFullPath(in_relative);
				}
				else
				{
                    // Forces exactly one trailing separator. Without it, URI resolution treats the
                    // last folder name as a file and replaces it, so "C:\data" plus "a.bmp" would
                    // give "C:\a.bmp" instead of "C:\data\a.bmp".
                    in_dir = in_dir.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                    
                    // Combining a base URI with a relative one follows URI resolution rules, and
                    // LocalPath turns the resulting file URI back into a Windows path. new
                    // Uri(in_dir) throws UriFormatException when in_dir is not an absolute path.
                    Uri current = new Uri(new Uri(in_dir), new Uri(in_relative, UriKind.Relative));
					 
					ret = current.LocalPath;
				}

				return ret;
			}
		}

	}
}
