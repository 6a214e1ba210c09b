using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace ValnoRa.Common
{
	/// <summary>
	/// A rich text box that gives its text as a document to print, page after page in the box's
	/// font within the margins.
	/// </summary>
	public class RichTextBoxEx : RichTextBox
	{
		public PrintDocument GetDocument()
		{
			PrintDocument document = new PrintDocument();
			int printed = 0;
			document.BeginPrint += delegate { printed = 0; };
			document.PrintPage += delegate(object sender, PrintPageEventArgs e)
			{
				int chars, lines;
				string rest = Text.Substring(printed);
				e.Graphics.MeasureString(rest, Font, e.MarginBounds.Size, StringFormat.GenericTypographic, out chars, out lines);
				e.Graphics.DrawString(rest, Font, Brushes.Black, e.MarginBounds, StringFormat.GenericTypographic);
				printed += chars;
				e.HasMorePages = printed < Text.Length;
			};
			return document;
		}
	}
}
