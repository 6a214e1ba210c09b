/*
 * Selects the card payment service: SumUp is 0 and Stripe is 1.
 */
namespace ValnoRa.DiLand.WindowsApp
{
	public enum CreditCardPaymentType
	{
		SumUp,

		Stripe
	}
}
