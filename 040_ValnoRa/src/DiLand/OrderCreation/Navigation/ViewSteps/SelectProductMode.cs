/*
 * Selects whether product selection skips the prints product or continues.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	public enum SelectProductMode
	{
		SkipPrintsProduct,
		Continue
	}
}
