/*
 * Three display behaviours for printer issues: list all printers, show a standard message, or show
 * a custom message, each with a StringValue label.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	public enum IssuesOnPrintingPrintersBehavior
	{
		[StringValue("S_Config_IssuesOnPrintingPrintersBehavior_DisplayAllPrinters")]
		DisplayAllPrinters,

		[StringValue("S_Config_IssuesOnPrintingPrintersBehavior_DisplayStandardMessage")]
		DisplayStandardMessage,

		[StringValue("S_Config_IssuesOnPrintingPrintersBehavior_DisplayCustomMessage")]
		DisplayCustomMessage
	}
}
