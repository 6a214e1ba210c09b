/*
 * Abstract base for text printers. Subclasses implement PrintText and may override LineSeparator,
 * which defaults to Environment.NewLine, and EncodeText, which returns its input unchanged; each
 * instance gets its own logger.
 */
using System;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters;

namespace ValnoRa.DiLand.WindowsApp.Receipts.TextPrinters
{
    internal abstract class TextPrinter
    {
        public TextPrinter()
        {
            this.Logger = LogManager.GetLogger(this);
        }

        protected Logger Logger { get; private set; }

        public abstract void PrintText(string text);

        public virtual string LineSeparator
        {
            get { return Environment.NewLine; }
        }

        public virtual string EncodeText(string str)
        {
            return str;
        }
    }
}
