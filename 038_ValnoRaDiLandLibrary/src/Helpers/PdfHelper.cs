using iTextSharp.text.pdf;

namespace ValnoRa.DiLand.Library.Helpers
{
    /// <summary>
    /// What the programs read of PDF documents.
    /// </summary>
    public static class PdfHelper
    {
        public static int GetNumberOfPages(string fileName)
        {
            var reader = new PdfReader(fileName);
            try
            {
                return reader.NumberOfPages;
            }
            finally
            {
                reader.Close();
            }
        }
    }
}
