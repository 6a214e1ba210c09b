/*
 * Holds a named entry with its remaining credit, description and test command; the error flag
 * drives both its colour and its display text.
 */
using System.Windows.Media;

namespace ValnoRa.DiLand.WindowsApp
{
	public class OnlinePassportInfo
	{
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

		public int CreditLeft { get; set; }

		public string Description { get; set; }

		/// <summary>
		/// Shows the name alone on error, otherwise the name and the credit; for example, Name "A"
		/// with CreditLeft 5 gives "A: 5".
		/// </summary>
		public string DisplayText
		{
			get
			{
				if (this.Error)
				{
					return this.Name;
				}

				return this.Name + ": " + this.CreditLeft;
			}
		}

		public bool Error { get; set; }

		public string Name { get; set; }

		public string TestCommand { get; set; }
	}
}
