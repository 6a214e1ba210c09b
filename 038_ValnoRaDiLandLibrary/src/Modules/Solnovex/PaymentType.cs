/*
 * Payment codes 0 and 100, where Paid is 0 and so the default.
 */
namespace ValnoRa.DiLand.Library.Modules.Solnovex
{
	public enum PaymentType
	{
		Paid = 0,
		PayAtShop = 100
	}
}
