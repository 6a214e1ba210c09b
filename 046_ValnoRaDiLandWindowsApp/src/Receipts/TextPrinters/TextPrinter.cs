/*
 * Defines what a text printer provides: a PrintText implementation, overridable line-separator and
 * text-encoding hooks, and a logger created in the base constructor.
 */
using System;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Utils;

namespace ValnoRa.DiLand.WindowsApp.Receipts.TextPrinters
{
    internal abstract class TextPrinter
    {
        public abstract void PrintText(string text);

        public TextPrinter()
        {
            this.Logger = LogManager.GetLogger(this);
        }

        protected Logger Logger
        {
            get;
            private set;
        }
       
        public virtual string LineSeparator
        {
            get { return Environment.NewLine; }
        }
        /// <summary>
        /// This default returns text unchanged; XamlImageTextPrinter overrides it to escape markup
        /// characters.
        /// </summary>
        public virtual string EncodeText(string str)
        {
            return str;
        }       

    }
}
