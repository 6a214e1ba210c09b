using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	/// <summary>
	/// Labels are resource keys naming the order of the three selection steps.
	/// </summary>
	public enum PrintProductSelectionMode
	{
		[StringValue("S_Config_PrintProductSelectionMode_PhotosSubcategoriesAndPrints")]
		PhotosSubcategoriesAndPrints,

		[StringValue("S_Config_PrintProductSelectionMode_SubcategoriesPhotosAndProducts")]
		SubcategoriesPhotosAndProducts,

		[StringValue("S_Config_PrintProductSelectionMode_SubcategoriesProductsAndPrints")]
		SubcategoriesProductsAndPrints
	}
}
