/*
 * Prints an order directly through the native PrintImages function, which takes up to two image
 * files per sheet. ExportOrder expands each line into Quantity copies and sends them in pairs
 * through PrintPendingImages. It handles an odd leftover according to EvenMode and stores the
 * count in order.DonePrints even when stopped or failing. GetProfileProducts builds products from
 * the printer's paper sizes and tags each with the PaperSize key that ExportOrder reads back.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using DevExpress.Xpo;
using ValnoRa.Common;
using ValnoRa.DiLand.Domain;

namespace ValnoRa.DiLand.OutputProfiles.Kodak6800
{
	/// <summary>
	/// Summary description for Kodak6800OutputProfile.
	/// </summary>
	[OutputProfile(typeof(Kodak6800OutputProfileDescriptor))]
	public class Kodak6800OutputProfile : OutputProfile
	{
		/// <summary>
		/// EvenMode values come from a product's custom properties. RequestEven only affects
		/// RequestEvenImages, while PrintBlank and RepeatLastImage fill the second slot of a final
		/// half sheet.
		/// </summary>
		const int EvenMode_Normal = 0;
		const int EvenMode_RequestEven = 1;
		const int EvenMode_PrintBlank = 2;
		const int EvenMode_RepeatLastImage = 3;

		// notare come le stringhe siano passate con lo StringBuilder
		[DllImport("ImagePrinter.dll", CharSet = CharSet.Ansi)]
		private static extern bool PrintImages(StringBuilder printerName, StringBuilder paperName, StringBuilder fileName1, StringBuilder fileName2);

		//Nome Stampante
		private string printerName = null;

		//Nome Carta
		private string paperName = null;

		public Kodak6800OutputProfile(string name, Hashtable customProperties) : base (name, customProperties)
		{
			printerName = DictionaryHelper.GetString(customProperties, "PrinterName", string.Empty);
		}


		#region Methods

		/// <summary>
		/// Returns the number of images sent when the native call reports success, and 0 on failure
		/// or for an empty list. With one image, the second name is an empty builder.
		/// </summary>
		private int PrintPendingImages(IList imagesToPrint)
		{
			if (imagesToPrint.Count > 0)
			{
				StringBuilder lPrinterName = new StringBuilder(printerName);
				StringBuilder lPaperName = new StringBuilder(paperName);
				StringBuilder lFilename1 = new StringBuilder((string)imagesToPrint[0]);
				StringBuilder lFilename2 = new StringBuilder();

				// se passo direttamente la stringa vuota mi da errore.
				if (imagesToPrint.Count == 2)
				{
					lFilename2 = new StringBuilder((string)imagesToPrint[1]);
				}

				if (Kodak6800OutputProfile.PrintImages(lPrinterName, lPaperName, lFilename1, lFilename2))
				{
					return imagesToPrint.Count;
				}
			}

            return 0; 
		}


		private string CreateBlankImage()
		{
			string tempFile = System.IO.Path.GetTempFileName();
			using (Bitmap bitmap = new Bitmap(15, 15))
			{
				bitmap.Save(tempFile, System.Drawing.Imaging.ImageFormat.Jpeg);
			}
			return tempFile;
		}

		public override void ExportOrder(DevExpress.Xpo.Session session, string orderId)
		{
			Order order = session.GetObjectByKey(typeof (Order), new Guid(orderId)) as Order;
			if (order != null)
			{
				int donePrints = 0;
                int evenMode = 0;
				IList imagesToPrint = new ArrayList();
				try
				{
					// Settings based on Device
					this.Refresh();
					foreach (OrderLine line in order.GetOrderLines())
					{
						paperName = DictionaryHelper.GetString(line.ProductOutputProfile.CustomProperties, "PaperSize", string.Empty);
						evenMode = DictionaryHelper.GetInteger(line.ProductOutputProfile.CustomProperties, "EvenMode", EvenMode_Normal);

						string filename = line.Prepare();
						for (int stampa = 0; stampa < line.Quantity; stampa++)
						{
							// Stopping returns at once, and the finally block still saves the
							// prints counted so far. An unpaired image still waiting in the list
							// is not printed.
							if (this.Stopped)
							{
								this.IsExportOrderHalted = true;
								return;
							}
							
							imagesToPrint.Add(filename);

							// quando ho raggiunto il numero di immagini per foglio stampo...
							if (imagesToPrint.Count == 2) // 2 => numero foglio duplex
							{
								donePrints += PrintPendingImages(imagesToPrint);
								imagesToPrint.Clear();
							}
						}
					}

					// Le eventuali immagini rimanenti nella lista sono da stampare
					string tempFile = null;
					// Padding adds a second image and takes one off donePrints, so only real
					// copies count: with three copies the pair adds 2 and the padded sheet nets 1,
					// giving 3. EvenMode is the last line's. In the other modes the single image
					// goes out alone.
					if (imagesToPrint.Count == 1)
					{
						if (evenMode == EvenMode_PrintBlank)
						{
							donePrints--;
							tempFile = CreateBlankImage();
							imagesToPrint.Add(tempFile);
						}
						else if (evenMode == EvenMode_RepeatLastImage)
						{
							donePrints--;
							imagesToPrint.Add(imagesToPrint[0]);
						}
					}
					donePrints += PrintPendingImages(imagesToPrint);
					if (tempFile != null)
					{
						CommonHelper.ForceDeleteFile(tempFile);
					}
				}
				finally
				{
					order.DonePrints = donePrints;
					order.Save();
				}
			}
		}


		public override ProfileProductInfo[] GetProfileProducts(string path)
		{
			System.Drawing.Printing.PrinterSettings ps = new System.Drawing.Printing.PrinterSettings();
			ps.PrinterName = printerName;
			using (Graphics g = ps.CreateMeasurementGraphics())
			{
				int vDpiX = System.Convert.ToInt32(g.DpiX);
				int vDpiY = System.Convert.ToInt32(g.DpiY);
				ArrayList products = new ArrayList();
				foreach (System.Drawing.Printing.PaperSize paper in ps.PaperSizes)
				{
					// trasformo le misure di stampa (hundreths of an inch) in misure di carta (in mm)
					// Hundredth of inch * 0.254 = mm
					int paperHeight = System.Convert.ToInt32(paper.Height * 0.254);
					int paperWidth = System.Convert.ToInt32(paper.Width * 0.254);

					ProfileProductInfo product = new ProfileProductInfo(paper.PaperName, vDpiX, vDpiY, paperHeight, paperWidth);
					// PaperSize is the key ExportOrder reads from the product's custom properties
					// to choose the paper.
					product.CustomProps.Add("PaperSize", paper.PaperName);
					products.Add(product);
				}
				return (ProfileProductInfo[])(products.ToArray(typeof(ProfileProductInfo)));
			}
		}


		public override int DefaultPrintType()
		{
			return (int)PrintType.FillImage;
		}


		public override bool RequestEvenImages(Hashtable customProperties)
		{
            int evenMode = DictionaryHelper.GetInteger(customProperties, "EvenMode", EvenMode_Normal);
			return evenMode == EvenMode_RequestEven;
        }

		#endregion
	}
}
