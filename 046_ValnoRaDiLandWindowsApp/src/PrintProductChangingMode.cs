using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	/// <summary>
	/// Labels are resource keys. Values run from AllProducts at 0 to
	/// OnlyProductsOfSameOutputProfile at 2.
	/// </summary>
	public enum PrintProductChangingMode
	{
		[StringValue("S_Config_PrintProductChangingMode_AllProducts")]
		AllProducts,

		[StringValue("S_Config_PrintProductChangingMode_OnlyProductsInCurrentCategory")]
		OnlyProductsInCurrentCategory,

		[StringValue("S_Config_PrintProductChangingMode_OnlyProductsOfSameOutputProfile")]
		OnlyProductsOfSameOutputProfile
	}
}
