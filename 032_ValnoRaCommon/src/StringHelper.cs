using System.IO;

namespace ValnoRa.Common
{
	public sealed class StringHelper
	{
		private StringHelper()
		{
		}

		/// <summary>
		/// The first length characters, or the whole string when it is shorter.
		/// </summary>
		public static string StringLeft(string str, int length)
		{
			return str.Length <= length ? str : str.Substring(0, length);
		}

		public static bool ContainsInvalidFileCharacters(string str)
		{
			return str.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0;
		}
	}
}
