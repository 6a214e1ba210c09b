using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.WindowsPrinter
{
	/// <summary>
	/// Prints composed order pages through GDI+, one page per sheet of the named paper, each image
	/// turned to the sheet's orientation and stretched over the whole sheet.
	/// </summary>
	internal class GdiPlusOrderPagePrinter
	{
		private readonly string printerName;
		private readonly string paperName;
		private readonly IList<OrderPage> orderPages;

		public GdiPlusOrderPagePrinter(string printerName, string paperName, IList<OrderPage> orderPages)
		{
			this.printerName = printerName;
			this.paperName = paperName;
			this.orderPages = orderPages;
		}

		public void Print()
		{
			using (var document = new PrintDocument())
			{
				document.PrinterSettings.PrinterName = printerName;
				// A paper the printer does not list leaves its default paper in use.
				var paperSize = document.PrinterSettings.PaperSizes.Cast<PaperSize>().FirstOrDefault(x => x.PaperName == paperName);
				if (paperSize != null)
					document.DefaultPageSettings.PaperSize = paperSize;
				document.PrintController = new StandardPrintController();
				var index = 0;
				document.PrintPage += (sender, e) =>
				{
					using (var image = Image.FromFile(orderPages[index].Compose().FullName))
					{
						if ((image.Width > image.Height) != (e.PageBounds.Width > e.PageBounds.Height))
							image.RotateFlip(RotateFlipType.Rotate90FlipNone);
						e.Graphics.DrawImage(image, e.PageBounds);
					}
					index++;
					e.HasMorePages = index < orderPages.Count;
				};
				document.Print();
			}
		}
	}
}
