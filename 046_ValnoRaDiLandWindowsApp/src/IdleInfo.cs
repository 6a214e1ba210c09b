/*
 * Holds two lines and a text for an idle status display, plus an error flag that selects the
 * background colour.
 */
using System.Windows;
using System.Windows.Media;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.WindowsApp
{
	public class IdleInfo
	{
		/// <summary>
		/// Derived from Error on every read: Crimson when it is true, otherwise DarkGreen.
		/// </summary>
		public Brush Background
		{
			get
			{
				if (this.Error)
				{
					return Brushes.Crimson;
				}

				return Brushes.DarkGreen;
			}
		}

		public bool Error { get; set; }

		public string Line1 { get; set; }

		public string Line2 { get; set; }

		public string Text { get; set; }
	}
}
