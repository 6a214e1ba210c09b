/*
 * Lists nine kiosk modes, Standard at 0 through Enabled at 8, each with a StringValue label.
 * Values follow declaration order, so reordering the members changes every later number.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	public enum KioskMode
	{
		[StringValue("S_Config_KioskMode_Standard")]
		Standard,

		[StringValue("S_Config_KioskMode_Event")]
		Event,
		
		[StringValue("S_Config_KioskMode_SendAndPrint")]
		SendAndPrint,

		[StringValue("S_Config_KioskMode_Museum")]
		Museum,

		[StringValue("S_Config_KioskMode_Order")]
		Order,

		[StringValue("S_Config_KioskMode_WithMediaCards")]
		WithMediaCards,

		[StringValue("S_Config_KioskMode_Shutter")]
		Shutter,

		[StringValue("S_Config_KioskMode_Kiosk2")]
		Kiosk2,

		[StringValue("S_Config_KioskMode_Enabled")]
		Enabled
	}
}
