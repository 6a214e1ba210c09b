// Stand-in for the Fargo card-printer SDK (a device SDK, not to be had): no Fargo printer is ever
// found, so opening one by name throws and nothing else is reached.
using System;

namespace Fargo.PrinterSDK
{
	public class PrinterInfo
	{
		public PrinterInfo(string printerName)
		{
			throw NoPrinter.Found(printerName);
		}

		public int CardCount { get; }
		public string CurrentEEPROMSettings { get; }
		public string DefaultEEPROMSettings { get; }
		public string FilmOEMPartNumber { get; }
		public string FilmPartNumber { get; }
		public int FilmPercentRemaining { get; }
		public string FirmwareVersion { get; }
		public string RibbonOEMPartNumber { get; }
		public string RibbonPartNumber { get; }
		public int RibbonPercentRemaining { get; }
		public string SerialNumber { get; }

		public string CurrentActivity() => null;

		public string PrinterError() => null;
	}

	public class PrintJob : IDisposable
	{
		public PrintJob(string printerName)
		{
			throw NoPrinter.Found(printerName);
		}

		public void AddPrintImageElement(string imagePath, int copies, int x, int y, int side)
		{
		}

		public void DoPrint(string documentName)
		{
		}

		public void FinishDoc()
		{
		}

		public void CancelJob()
		{
		}

		public void Dispose()
		{
		}
	}

	public class DiagnosticsUtil
	{
		public DiagnosticsUtil(string printerName)
		{
			throw NoPrinter.Found(printerName);
		}

		public void WakeUpPrinter()
		{
		}
	}

	static class NoPrinter
	{
		public static Exception Found(string printerName)
		{
			return new InvalidOperationException("No Fargo printer named '" + printerName + "' was found.");
		}
	}
}
