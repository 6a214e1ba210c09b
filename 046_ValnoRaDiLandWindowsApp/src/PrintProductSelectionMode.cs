/*
 * Eight ways of presenting print product selection, PhotosSubcategoriesAndPrints at 0 through
 * CanAddMorePhotosToOrder at 7, each with a StringValue label.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	public enum PrintProductSelectionMode
	{
		[StringValue("S_Config_PrintProductSelectionMode_PhotosSubcategoriesAndPrints")]
		PhotosSubcategoriesAndPrints,

		[StringValue("S_Config_PrintProductSelectionMode_SubcategoriesPhotosAndProducts")]
		SubcategoriesPhotosAndProducts,

		[StringValue("S_Config_PrintProductSelectionMode_SubcategoriesProductsAndPrints")]
		SubcategoriesProductsAndPrints,

		[StringValue("S_Config_PrintProductSelectionMode_ForceShow")]
		ForceShow,

		[StringValue("S_Config_PrintProductSelectionMode_TreeBased")]
		TreeBased,

		[StringValue("S_Config_PrintProductSelectionMode_CategorySelect")]
		CategorySelect,

		[StringValue("S_Config_PrintProductSelectionMode_EasyPrintSelect")]
		EasyPrintSelect,

		/// <summary>
		/// Values are sequential rather than bit flags, so one setting selects exactly one of these
		/// members and cannot combine them.
		/// </summary>
		[StringValue("S_Config_PrintProductSelectionMode_CanAddMorePhotosToOrder")]
		CanAddMorePhotosToOrder
	}
}
