/*
 * Records the chosen payment way: not selected, QR, terminal, or cash.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation
{
	public enum StripePaymentType
	{
		NotSelected,
		QR,
		Terminal,
		Cash
	}
}
