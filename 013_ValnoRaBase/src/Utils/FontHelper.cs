namespace ValnoRa.Base.Utils
{
	using System.Windows.Media;

	public static class FontHelper
	{
		public static FontFamily GetDefaultFont()
		{
			return GetFontFamily("Arial");
		}

		public static FontFamily GetFontFamily(string name)
		{
			return new FontFamily(name);
		}
	}
}
