/*
 * Single-method contract that maps an input text to its formatted text.
 */
namespace ValnoRa.DiLand.WindowsApp.Receipts.TextFormatters
{
    internal interface ITextFormatter
    {
        string GetFormattedText(string text);
    }
}
