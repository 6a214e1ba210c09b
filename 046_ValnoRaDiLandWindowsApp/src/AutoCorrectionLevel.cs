/*
 * Orders automatic correction strength from Low (0) to High (2), giving each value a StringValue
 * label.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	public enum AutoCorrectionLevel
	{
		[StringValue("S_Config_AutoCorrectionLevel_Low")]
		Low,

		[StringValue("S_Config_AutoCorrectionLevel_Medium")]
		Medium,

		[StringValue("S_Config_AutoCorrectionLevel_High")]
		High
	}
}
