/*
 * Converts a service Printer into a PrinterDriverPrinter held by this wrapper, mapping identity,
 * status, DPI, paper and every format, each format going through the format wrapper's own
 * conversion.
 */
using System;
using System.Linq;
using ValnoRa.DiLand.Interfaces;
using LanleDor;

namespace ValnoRa.DiLand.WindowsApp.Kis.Utils
{
	public class PrinterDriverPrinterWrapper
	{
		public PrinterDriverPrinterWrapper(PrinterDriverPrinter printer)
		{
			PrinterDriverPrinter = printer;
		}

		public PrinterDriverPrinter PrinterDriverPrinter { get; private set; }

		public static explicit operator PrinterDriverPrinterWrapper(Printer kisPrinter)
		{
			PrintFormat firstFormat = kisPrinter.Formats.FirstOrDefault();

			PrinterDriverPrinter result = new PrinterDriverPrinter
			{
				SerialNumber = kisPrinter.PrinterName,
				Id = kisPrinter.PrinterId,
				Model = kisPrinter.PrinterType,
				StatusDescription = kisPrinter.Status.ToString()
			};

			// A printer the service could not query carries the error's text: it falls to StatusError.
			CommonPrinter.EPrinterStatus status;
			Enum.TryParse(kisPrinter.Status, out status);
			switch (status)
			{
				case CommonPrinter.EPrinterStatus.READY: result.Status = PrinterDriverPrinterStatus.Ready; break;
				case CommonPrinter.EPrinterStatus.KO: result.Status = PrinterDriverPrinterStatus.Disconnected; break;
				default: result.Status = PrinterDriverPrinterStatus.StatusError; break;
			}

			// The guard matters because Min and First throw on an empty Formats list; with no
			// formats, DPI, media and paper stay unset.
			if (firstFormat != null)
			{
				int remainingPaper = kisPrinter.Formats.Min(x => x.RemainingPaper);
				// Media and paper describe the format with least paper, while DPI comes from the
				// first. For formats A(50) and B(20): PaperRemaining is "20", InstalledMedia is
				// B's Format, DPI is A's.
				string format = kisPrinter.Formats.OrderBy(x => x.RemainingPaper).First().Format;
				result.DpiX = (int)firstFormat.DpiX;
				result.DpiY = (int)firstFormat.DpiY;
				result.InstalledMedia = format;
				result.PaperRemaining = remainingPaper.ToString();
			}

			foreach (PrintFormat kisFormat in kisPrinter.Formats)
			{
				var kisFormatWrapper = (PrinterDriverFormatWrapper)kisFormat;
				result.Formats.Add(kisFormatWrapper.PrinterDriverFormat);

				// An unavailable printer forces each of its formats unavailable; otherwise each
				// keeps whatever the format conversion set.
				if (!kisPrinter.IsAvailable)
				{
					kisFormatWrapper.PrinterDriverFormat.IsAvailable = false;
				}
			}

			return new PrinterDriverPrinterWrapper(result);
		}
	}
}
