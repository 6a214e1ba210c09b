namespace ValnoRa.Base.Utils
{
	using System.Windows.Media;

	public static class ColorUtils
	{
		/// <summary>
		/// Reads "#AARRGGBB", "#RRGGBB" or a colour name.
		/// </summary>
		public static Color ToColor(string color)
		{
			return (Color)ColorConverter.ConvertFromString(color);
		}

		/// <summary>
		/// Writes "#AARRGGBB".
		/// </summary>
		public static string ToHexString(Color color)
		{
			return color.ToString();
		}
	}
}
