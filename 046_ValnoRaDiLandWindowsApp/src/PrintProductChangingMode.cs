using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	/// <summary>
	/// Labels are resource keys. Values run from AllProducts at 0 to
	/// Disabled at 3.
	/// </summary>
	public enum PrintProductChangingMode
	{
		[StringValue("S_Config_PrintProductChangingMode_AllProducts")]
		AllProducts,

		[StringValue("S_Config_PrintProductChangingMode_OnlyProductsInCurrentCategory")]
		OnlyProductsInCurrentCategory,

		[StringValue("S_Config_PrintProductChangingMode_OnlyProductsOfSameOutputProfile")]
		OnlyProductsOfSameOutputProfile,

		[StringValue("S_Config_PrintProductChangingMode_Disabled")]
		Disabled
	}
}
