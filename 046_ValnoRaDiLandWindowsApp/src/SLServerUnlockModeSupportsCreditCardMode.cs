/*
 * Three options: None labelled as disabled, Local labelled Client, and SLServer.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	public enum SLServerUnlockModeSupportsCreditCardMode
	{
		[StringValue("S_Texts_Disabled")]
		None,

		[StringValue("Client")]
		Local,

		[StringValue("SLServer")]
		SLServer
	}
}
