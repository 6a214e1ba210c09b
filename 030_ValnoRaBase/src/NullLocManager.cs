/*
 * Fallback ILocManager that always reports "it" as the language and returns each string id
 * unchanged, ignoring args.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValnoRa.Base
{
	public class NullLocManager : ILocManager
	{
		public string CurrentLanguage { get { return "it"; } }

		public string GetString(string stringId, params object[] args)
		{
			return stringId;
		}
	}
}
