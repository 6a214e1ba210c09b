namespace ValnoRa.Base.Utils
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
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

		/// <summary>
		/// The family of that name from the program's font folders when one holds it (a saved
		/// text keeps only the name), else the installed one.
		/// </summary>
		public static FontFamily GetFontFamily(this string name)
		{
			return FontsDirectories.SelectMany(x => Fonts.GetFontFamilies(new Uri(x.EnsureSuffix("\\")).AbsoluteUri))
				.FirstOrDefault(x => x.FamilyNames.Values.Contains(name)) ?? new FontFamily(name);
		}
	}
}
