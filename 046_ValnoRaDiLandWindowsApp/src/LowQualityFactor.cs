/*
 * Four quality grades, None at 0 through High at 3, each carrying a StringValue label.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	public enum LowQualityFactor
	{
		[StringValue("S_Config_LowQualityFactor_None")]
		None,

		[StringValue("S_Config_LowQualityFactor_Low")]
		Low,

		[StringValue("S_Config_LowQualityFactor_Medium")]
		Medium,

		[StringValue("S_Config_LowQualityFactor_High")]
		High
	}
}
