/*
 * Converts WPF print tickets to and from strings, and builds a PrintDialog for a named local or
 * connected print queue using either a stored ticket or the queue's default.
 */
namespace ValnoRa.Base.Utils {
	using System;
	using System.IO;
	using System.Linq;
	using System.Printing;
	using System.Windows.Controls;

	public static class PrintingUtils {
		#region Public Methods and Operators

		public static string ConvertPrintTicketToString(PrintTicket printTicket) {
			using (var ms = new MemoryStream()) {
				printTicket.SaveTo(ms);
				// Rewinds after SaveTo so the reader starts at the ticket's first byte.
				ms.Position = 0;
				using (var stream = new StreamReader(ms)) {
					return stream.ReadToEnd();
				}
			}
		}

		public static PrintTicket ConvertStringToPrintTicket(string str) {
			using (var ms = new MemoryStream()) {
				// ASCII encoding turns every non-ASCII character into '?' before the ticket is
				// parsed.
				byte[] bytes = System.Text.Encoding.ASCII.GetBytes(str);
				ms.Write(bytes, 0, bytes.Length);
				ms.Position = 0;
				return new PrintTicket(ms);
			}
		}

		public static PrintDialog CreatePrintDialog(string printQueueFullName, string printTicketContent) {
			var pd = new PrintDialog();
			pd.PrintQueue = GetPrintQueueByFullName(printQueueFullName);
			if (!String.IsNullOrEmpty(printTicketContent)) {
				pd.PrintTicket = ConvertStringToPrintTicket(printTicketContent);
			} else {
				pd.PrintTicket = pd.PrintQueue.DefaultPrintTicket;
			}

			return pd;
		}

		public static PrintQueue GetPrintQueueByFullName(string fullName) {
			using (var printServer = new LocalPrintServer()) {
				// Searches local and connection queues and matches the full name
				// case-insensitively. It returns null when no queue matches, and then the dialog's
				// default-ticket branch has no queue to read.
				return
					printServer.GetPrintQueues(
						new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections })
						.FirstOrDefault(x => x.FullName.Equals(fullName, StringComparison.OrdinalIgnoreCase));
			}
		}

		#endregion
	}
}
