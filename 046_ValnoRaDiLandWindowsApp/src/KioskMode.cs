using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	/// <summary>
	/// Labels are resource keys. Values follow declaration order, starting from Standard at 0.
	/// </summary>
	public enum KioskMode
	{
		[StringValue("S_Config_KioskMode_Standard")]
		Standard,

		[StringValue("S_Config_KioskMode_Event")]
		Event,
		
		[StringValue("S_Config_KioskMode_SendAndPrint")]
		SendAndPrint,

		[StringValue("S_Config_KioskMode_Museum")]
		Museum
	}
}
