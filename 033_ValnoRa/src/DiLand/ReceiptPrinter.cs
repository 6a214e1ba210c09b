/*
 * Sends a finished receipt to one of three outputs, all taking the text from Receipt.GetContent: a
 * named Windows printer, a plain file, or an RS-232 serial port. Each PrintReceipt call is
 * self-contained: the Windows printer uses a temporary file that it deletes, the file printer
 * overwrites its path, and the serial printer opens and closes the port on every call.
 */
using System.IO;
using System.Windows.Forms;
using Rs232;

using ValnoRa.Common;

namespace ValnoRa.DiLand {
	/// <summary>
	/// Summary description for ReceiptPrinter.
	/// </summary>
	public abstract class ReceiptPrinter {
		public abstract void PrintReceipt(Receipt receipt);
	}

    public sealed class ReceiptWindowsPrinter : ReceiptPrinter {
		private string name = null;

		public ReceiptWindowsPrinter(string name) {
            this.name = name;
		}

		/// <summary>
		/// The content is written to a temporary file and loaded from there into the rich text box.
		/// The file is deleted in the finally block even if loading or printing fails.
		/// </summary>
		public override void PrintReceipt(Receipt receipt) {
			string content = receipt.GetContent();
			string filePath = Path.GetTempFileName();
			try {
				using(StreamWriter sw = new StreamWriter(filePath)) {
					sw.Write(content);
				}
				RichTextBoxEx rtb = new RichTextBoxEx();
				rtb.LoadFile(filePath);
				System.Drawing.Printing.PrintDocument doc = rtb.GetDocument();
				// StandardPrintController prints without the progress dialog that the default
				// controller shows.
				doc.PrintController = new System.Drawing.Printing.StandardPrintController();
				doc.PrinterSettings.PrinterName = this.name;
				doc.DefaultPageSettings.Margins = new System.Drawing.Printing.Margins(0, 0, 0, 0);
				doc.Print();
			}
			finally {
				CommonHelper.ForceDeleteFile(filePath);
			}
		}
	}

    public sealed class ReceiptTestPrinter : ReceiptPrinter {
        private string path = null;

        public ReceiptTestPrinter(string path) {
            this.path = path;
        }

        public override void PrintReceipt(Receipt receipt) {
            string content = receipt.GetContent();

            // File.CreateText truncates any existing file, so each call keeps only the latest
            // receipt.
            using (StreamWriter w = File.CreateText(this.path)) {
                w.Write(content);
                w.Flush();
                w.Close();
            }
        }
    }

    public sealed class ReceiptRs232Printer : ReceiptPrinter {
		private Rs232.Rs232 port = null;

		private int portNumber = 1;
		private int baudRate = 9600;

		public ReceiptRs232Printer(int portNumber, int baudRate) {
			this.portNumber = portNumber;
			this.baudRate = baudRate;
		}

		/// <summary>
		/// Opens the configured port with 8 data bits, parity 0, one stop bit and XON/XOFF flow
		/// control.
		/// </summary>
		private Rs232.Rs232 OpenPort() {
			Rs232.Rs232 newPort = new Rs232.Rs232();
			newPort.Port = this.portNumber;
			newPort.BaudRate = this.baudRate;
			newPort.Parity = 0;
			newPort.DataBit = 8;
			newPort.StopBit = Rs232.Rs232.DataStopBit.StopBit_1;
			newPort.UseXonXoff = true;
			newPort.Open();
			return newPort;
		}

		/// <summary>
		/// The port is opened before the try block, so if opening fails, Close is not reached. Once
		/// the port is open it is closed after the write, even if the write throws. Both buffers
		/// are purged before the content is sent.
		/// </summary>
		public override void PrintReceipt(Receipt receipt) {
			this.port = this.OpenPort();
			try {
				//pulizia buffer
				this.port.PurgeBuffer(
					Rs232.Rs232.PurgeBuffers.RXClear | Rs232.Rs232.PurgeBuffers.TxClear);

				string content = receipt.GetContent();
				this.port.Write(content);
			}
			finally {
				//chiusura
				this.port.Close();
			}
		}
	}
}
