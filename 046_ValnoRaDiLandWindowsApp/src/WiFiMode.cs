/*
 * Wi-Fi connection mode: Normal is 0 and AdHoc is 1, each with a StringValue label.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	public enum WiFiMode
	{
		[StringValue("S_Config_WiFiMode_Normal")]
		Normal,

		[StringValue("S_Config_WiFiMode_AdHoc")]
		AdHoc
	}
}
