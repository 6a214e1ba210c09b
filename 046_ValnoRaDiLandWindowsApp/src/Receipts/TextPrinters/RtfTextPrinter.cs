/*
 * Prints receipt text as RTF on a named printer. Characters from a fixed set, plus their uppercase
 * forms, are turned into RTF Unicode escapes. The text is then written to a temporary file, loaded
 * into a rich text box, and printed through that box's print document with the same margin on all
 * four sides.
 */
using System;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using ValnoRa.Common;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.WindowsApp.Receipts.TextPrinters
{
    class RtfTextPrinter : TextPrinter
    {
        private readonly int margin;
        private readonly string printerName;

        public RtfTextPrinter(string printerName, int margin)
        {
            this.printerName = printerName;
            this.margin = margin;
        }

        public override string LineSeparator => "\\par ";

        public string GetRtfEncoding(char c)
        {
            var ascii = Convert.ToInt32(c);
            return char.IsLetter(c) && ascii < 128 ? c.ToString() : "\\u" + ascii + "?";
        }

        public override void PrintText(string text)
        {
            using (var tempFile = new TemporaryContext())
            {
                var file = tempFile.GetFile();

                var chars = "£$€ÄäÖöÜüß€àèéìùòçæœáéíóúàèìòùäëïöüÿâêîôûåøØÅÁÀÂÄÈÉÊËÍÎÏÌÒÓÔÖÚÙÛÜŸÇÆŒ".ToCharArray();
                // Union adds the uppercase forms and drops duplicates, so each character is
                // replaced only once.
                foreach (var c in chars.Union(chars.Select(x => x.ToString().ToUpper()[0])))
                {
                    text = text.Replace(c.ToString(), GetRtfEncoding(c));
                }

                File.WriteAllText(file.FullName, text);

                using (var document = new RichTextBoxEx())
                {
                    document.LoadFile(file.FullName);
                    using (var printDocument = document.GetDocument())
                    {
                        printDocument.PrintController = new StandardPrintController();
                        printDocument.PrinterSettings.PrinterName = printerName;
                        printDocument.DefaultPageSettings.Margins = new Margins(margin, margin, margin, margin);
                        printDocument.Print();
                    }
                }
            }
        }
    }
}
