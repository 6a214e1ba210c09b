/*
 * Sends one batch of a queue document's pending pages to a Windows printer and marks them printed.
 * PrintDocument resolves the channel and profile from the document's order line and finds the
 * print queue by name. It returns without printing when no page is pending, the queue is missing,
 * busy or reports an error. Otherwise it composes each page and prints it through GDI+, or through
 * a print dialog when a print ticket is configured. Only the first page range is handled per call;
 * later ranges stay pending for following calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows.Controls;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.WindowsPrinter
{
	internal class WindowsPrinterPrinterQueueDocumentPrinter : PrinterQueueDocumentPrinter
	{
		/// <summary>
		/// Queue status checks run only on OS version 6.1 or later; below that, GetLastError
		/// reports no error and IsPrinting reports idle.
		/// </summary>
		private bool AreSupportedPrintQueueOperations
		{
			get
			{
				var xpSp4Version = new Version("6.1");
				return Environment.OSVersion.Version >= xpSp4Version;
			}
		}
		
		public override void PrintDocument(PrinterQueueDocument document, Action checkStatus, ref bool printed)
		{
			var pages = document.GetPagesToPrint();
			if (pages.Count == 0)
			{
				Logger.Info("Nessuna stampa da effettuare => prossima stampante");
				return;
			}
			
			var orderLine = document.OrderLine;
			var channel = (WindowsPrinterOutputProfileChannel)orderLine.OutputProfileChannel;
			var outputProfile = (WindowsPrinterOutputProfile)(channel.OutputProfile);
			
			var printQueue = PrintingUtils.GetPrintQueueByFullName(outputProfile.PrinterName);
			if (printQueue == null)
			{
				Logger.Info("Stampante => prossima stampante");
				return;
			}
			
			// Ranges are sized at least two: an ImagesPerDocument of 0 or 1 becomes 2.
			var imagesPerDocument = Math.Max(channel.ImagesPerDocument, 2);
			var pageRanges = pages.GetRanges(imagesPerDocument);
			
			// Primo Elemento
			var pagesToPrint = pageRanges.FirstOrDefault();
			if (pagesToPrint.Count == 0)
			{
				Logger.Info("Nessuna stampa da effettuare => prossima stampante");
				return;
			}
			
			if (IsPrinting(printQueue))
			{
				Logger.Info("La stampante sta già lavorando => prossima stampante");
				return;
			}
			
			// Assigned before the check, so a null result clears an error stored by an earlier
			// call.
			document.LastError = GetLastError(printQueue);
			if (!string.IsNullOrEmpty(document.LastError))
			{
				Logger.Info("La stampante ha restituito un errore => prossima stampante", LogParams.Add("Error", document.LastError));
				return;
			}

			var orderPages = new List<OrderPage>();
			foreach (var pageToPrint in pagesToPrint)
			{
				checkStatus();
				try
				{
					pageToPrint.OrderPage.Compose();
				}
				catch (Exception ex)
				{
					CommonUtils.CollectGC();
					// The first OutOfMemoryException or ArgumentException for an order sets the
					// order flag, commits it and shuts the application down with exit code 1. A
					// later failure on the same order finds the flag set and rethrows instead.
					if ((ex is OutOfMemoryException || ex is ArgumentException) && pageToPrint.OrderPage.OrderLine.Order.OutOfMemoryException == false)
					{
						pageToPrint.OrderPage.OrderLine.Order.OutOfMemoryException = true;
						pageToPrint.UnitOfWork.CommitChanges();
						Logger.Error("Riavvio del programma in seguito ad OutOfMemoryException", ex);

						System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
							{
								System.Windows.Application.Current.Shutdown(1);
							}));
						return;
					}
					throw;
				}
				
				orderPages.Add(pageToPrint.OrderPage);
			}
		    if (string.IsNullOrEmpty(channel.GlossyPrintTicket))
			{
				var printer=new GdiPlusOrderPagePrinter(outputProfile.PrinterName, channel.Format, orderPages);
                printer.Print();
			}
			else
			{
                // Glossy paper uses the glossy ticket and any other paper type uses the matte one;
                // the envelope number becomes the print job's name.
                var printTicket = document.PaperType == PaperType.Glossy ? channel.GlossyPrintTicket : channel.MattePrintTicket;
				var printDialog=PrintingUtils.CreatePrintDialog(outputProfile.PrinterName, printTicket);

				var capabilities = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket);
				printDialog.PrintDocument(new WindowsPrinterOutputProfileDocumentPaginator(orderPages, capabilities), orderLine.OrderEnvelope.Number);
			}
			
			// Etichetto le pagine come stampate
			foreach (var pageToPrint in pagesToPrint)
			{
				// Reached only after printing returns, so an exception leaves these pages pending
				// for the next call.
				pageToPrint.Printed = true;
				printed = true;
			}
		}

		private string GetLastError(System.Printing.PrintQueue printQueue)
		{
			if (AreSupportedPrintQueueOperations)
			{
				// Conditions are tested in this order and the first true one gives the message;
				// null means no problem was found.
				if (printQueue.HasPaperProblem)
					return "Has a paper problem";
				else if (printQueue.IsDoorOpened)
					return "Has an open door";
				else if (printQueue.IsNotAvailable)
					return "Is not available";
				else if (printQueue.IsOffline)
					return "Is off line";
				else if (printQueue.IsOutOfMemory)
					return "Is out of memory";
				else if (printQueue.IsOutOfPaper)
					return "Is out of paper";
				else if (printQueue.IsPaperJammed)
					return "Has a paper jam";
				else if (printQueue.IsPaused)
					return "Is paused";
				else if (printQueue.NeedUserIntervention)
					return "Needs user intervention";
				else if (printQueue.IsInError)
					return "Is in an error state";
			}

			return null;
		}

		private bool IsPrinting(System.Printing.PrintQueue printQueue)
		{
			// A single job in the queue still counts as idle; only two or more jobs mean busy.
			return AreSupportedPrintQueueOperations && printQueue.NumberOfJobs > 1;
		}
	}
}
