/*
 * Selects whether automatic red-eye correction is off, or on with or without a preview, each value
 * carrying a StringValue label.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	public enum AutoRedEyeCorrectionMode
	{
		[StringValue("S_Config_AutoRedEyeCorrectionMode_Disabled")]
		Disabled,

		[StringValue("S_Config_AutoRedEyeCorrectionMode_EnabledWithPreview")]
		EnabledWithPreview,

		[StringValue("S_Config_AutoRedEyeCorrectionMode_EnabledWithoutPreview")]
		EnabledWithoutPreview
	}
}
