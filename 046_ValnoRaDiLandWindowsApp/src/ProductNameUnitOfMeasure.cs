/*
 * Selects centimeters (0) or inches (1) as the product name unit, each with a StringValue label.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	public enum ProductNameUnitOfMeasure
	{
		[StringValue("S_Config_ProductNameUnitOfMeasure_Centimeters")]
		Centimeters,

		[StringValue("S_Config_ProductNameUnitOfMeasure_Inches")]
		Inches
	}
}
