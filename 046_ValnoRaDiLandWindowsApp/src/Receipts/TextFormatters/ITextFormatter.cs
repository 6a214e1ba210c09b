/*
 * Internal contract that maps one text string to its formatted form.
 */
namespace ValnoRa.DiLand.WindowsApp.Receipts.TextFormatters
{
	internal interface ITextFormatter
	{
		string GetFormattedText(string text);
	}
}
