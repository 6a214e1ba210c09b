/*
 * Records the choice to fit images, fill images, or decide by product.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation
{
	public enum SelectFitOrFillResult
	{
		FitImages,
		FillImages,
		FitOrFillByProduct
	}
}
