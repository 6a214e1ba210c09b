namespace ValnoRa.Base.Utils
{
	using System.Collections.Generic;
	using System.Windows.Media;

	public static class FontHelper
	{
		/// <summary>
		/// Folders of fonts the program adds to the system's.
		/// </summary>
		public static readonly List<string> FontsDirectories = new List<string>();

		public static FontFamily GetDefaultFont()
		{
			return GetFontFamily("Arial");
		}

		public static FontFamily GetFontFamily(this string name)
		{
			return new FontFamily(name);
		}
	}
}
