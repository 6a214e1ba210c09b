/*
 * Reports whether a printer name contains any of three model keywords, ignoring case. The first
 * match returns true, and a null name throws on IndexOf.
 */
namespace ValnoRa.DiLand.WindowsApp.Receipts
{
    public static class ReceiptUtils
    {
        public static bool IsIxvonoPrinter(string printerName)
        {
            string[] ixvonoKeywords = new string[] { "DS620", "DS40", "RX1" };
            foreach (var keyword in ixvonoKeywords)
            {
                if (printerName.IndexOf(keyword, System.StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            return false;
        }
    }
}
