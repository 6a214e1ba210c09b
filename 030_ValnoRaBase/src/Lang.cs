/*
 * Holds one global ILocManager, which is a NullLocManager until something assigns another.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ValnoRa.Base
{
	public static class Lang
	{
		static Lang()
		{
			LocManager = new NullLocManager();
		}

		public static ILocManager LocManager { get; set; }
	}
}
