/*
 * Saves each receipt text unchanged as its own file in the configured directory, which supplies a
 * unique child file name based on Receipt.txt.
 */
using System.IO;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.WindowsApp.Receipts.TextPrinters
{
    class FileTextPrinter : TextPrinter
    {
        private readonly DirectoryInfoEx directory;

        public FileTextPrinter(string directory)
        {
            this.directory = new DirectoryInfoEx(directory, true);
        }

        public override void PrintText(string text)
        {
            var file = directory.GetUniqueChildFile("Receipt.txt");
            File.WriteAllText(file.FullName, text);
        }
    }
}
