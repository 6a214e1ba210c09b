/*
 * Immutable pairing of a driver print job with its page id and the path of the image to print.
 */
using ValnoRa.DiLand.Interfaces;

namespace Epson_A
{
    class PrintInfo
    {
        public PrintInfo(PrinterDriverJob print, int pageId, string imagePath)
        {
            Print = print;
            PageId = pageId;
            ImagePath = imagePath;
        }

        public string ImagePath { get; private set; }

        public int PageId { get; private set; }

        public PrinterDriverJob Print { get; private set; }
    }
}
