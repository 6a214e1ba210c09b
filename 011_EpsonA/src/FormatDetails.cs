namespace Epson_A
{
    /// <summary>
    /// A sheet-feeder format: width and height in tenths of a millimetre, and the spooler paper
    /// size code set on the printer before the format is printed.
    /// </summary>
    public class FormatDetails
    {
        public FormatDetails(string formatId, int photosPerPage, int width, int height, int paperSize)
        {
            FormatId = formatId;
            PhotosPerPage = photosPerPage;
            Width = width;
            Height = height;
            PaperSize = paperSize;
        }

        public string FormatId { get; private set; }

        public int Height { get; private set; }

        public int PaperSize { get; private set; }

        public int PhotosPerPage { get; private set; }

        public int Width { get; private set; }
    }
}
