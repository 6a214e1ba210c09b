/*
 * Receipt printer connection kinds, SerialPort at 0 through None at 4.
 */
namespace ValnoRa.DiLand.WindowsApp
{
	public enum ReceiptPrinterType
	{
		SerialPort,
		WindowsPrinter,
		Server,
		NetworkPrinter,
		None
	}
}
