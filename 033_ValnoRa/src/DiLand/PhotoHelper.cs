namespace ValnoRa.DiLand
{
	using System.IO;
	using System.Text;
	using System.Text.RegularExpressions;
	
	using Atalasoft.Imaging;
	
	/// <summary>
	/// Gives helper functions for photo handling.
	/// </summary>
	public sealed class PhotoHelper
	{
		private static string regexPattern = null;

		/// <summary>
		/// Prevents a default instance of the <see cref="PhotoHelper"/> class from being created.
		/// </summary>
		private PhotoHelper()
		{
		}

		/// <summary>
		/// Initializes static members of the <see cref="PhotoHelper"/> class.
		/// </summary>
		static PhotoHelper()
		{
			regexPattern = BuildRegexPattern();
		}

		/// <summary>
		/// Determinates if a passed path contains a valid photo or not.
		/// </summary>
		/// <param name="path">Path to photo.</param>
		/// <param name="minimumFileSizeInKb">File of the photo has to be at least this value.</param>
		/// <returns>Indicates if photo is valid or not.</returns>
		public static bool IsValidPhoto(string path, long minimumFileSizeInKb)
		{
			// The whole path must end in a dot and one of the known extensions, with at least one
			// character before the dot, in any letter case.
			bool result = Regex.IsMatch(path, regexPattern, RegexOptions.IgnoreCase);

			if (result)
			{
				// Integer division rounds down, so a 2047-byte file counts as 1 KB and fails a
				// minimum of 2.
				result = new FileInfo(path).Length / 1024 >= minimumFileSizeInKb;
			}

			return result;
		}

		private static string BuildRegexPattern()
		{
			string[] extensions = new string[]{"jpeg", "jpg", "jpe", "jif", "jfif", "j", "png", "tif", "tiff", "pcx", "tga", "pix", "bpx", "vda", "icb",
				"vst", "bmp", "rle", "dib", "wmf", "emf", "psd", "wbmp", "wbm", "wap", "gif", "giff", "tla", "pcd"};

			StringBuilder sbPatten = new StringBuilder();

			// The separator starts empty so no bar is placed before the first extension.
			string splitter = string.Empty;
			foreach (string extension in extensions)
			{
				sbPatten.Append(splitter);
				sbPatten.AppendFormat("({0})", extension);

				splitter = @"|";
			}

			// With the list above this gives a pattern of the form ^.+\.((jpeg)|(jpg)|...)$,
			// anchored at both ends.
			return string.Format(@"^.+\.({0})$", sbPatten.ToString());
		}
	}
}
