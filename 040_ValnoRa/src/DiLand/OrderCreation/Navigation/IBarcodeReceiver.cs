/*
 * Declares a single barcode handler that returns a boolean result for the given barcode string.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation
{
	public interface IBarcodeReceiver
	{
		bool ManageBarcode(string barcode);
	}
}
