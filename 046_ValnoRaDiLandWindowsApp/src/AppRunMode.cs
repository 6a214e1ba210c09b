/*
 * Lists three run modes, Manual, Auto and ShellReplacement, each carrying a StringValue label.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	public enum AppRunMode
	{
		[StringValue("S_Config_AppRunMode_Manual")]
		Manual,

		[StringValue("S_Config_AppRunMode_Auto")]
		Auto,

		[StringValue("S_Config_AppRunMode_ShellReplacement")]
		ShellReplacement
	}
}
