/*
 * Five photo source options, WiFiWithoutApp at 0 through QR at 4. Labels do not always match
 * member names; for example, WiFiWithoutApp uses S_PhotoSources_WiFi.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	public enum SendAndPrintModePhotoSource
	{
		[StringValue("S_PhotoSources_WiFi")]
		WiFiWithoutApp,

		[StringValue("S_PhotoSources_Bluetooth")]
		Bluetooth,

		[StringValue("S_PhotoSources_WiFiWithAirPrint")]
		WiFiWithAirPrint,

		[StringValue("S_PhotoSources_OnlineFileTransfer2")]
		OnlineFileTransfer,

		[StringValue("S_PhotoSources_QR")]
		QR
	}
}
