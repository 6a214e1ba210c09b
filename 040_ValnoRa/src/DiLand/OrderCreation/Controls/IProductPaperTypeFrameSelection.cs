/*
 * Exposes the currently selected paper type, product and product frame as read-only properties,
 * visible only inside this assembly.
 */
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
	internal interface IProductPaperTypeFrameSelection
	{
		PaperType SelectedPaperType { get; }
		Product SelectedProduct { get; }
		ProductFrame SelectedProductFrame { get; }
	}
}
