using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	/// <summary>
	/// Labels are resource keys, except SLServer, which carries a literal name instead.
	/// </summary>
	public enum OrderConfirmationMode
	{
		[StringValue("S_Config_OrderConfirmationMode_None")]
		None,

		[StringValue("S_Config_OrderConfirmationMode_Password")]
		Password,

		[StringValue("S_Config_OrderConfirmationMode_Delayed")]
		Delayed,

		[StringValue("S_Config_OrderConfirmationMode_Keypress")]
		Keypress,

		[StringValue("S_Config_OrderConfirmationMode_ByOperator")]
		ByOperator,

		[StringValue("S_Config_OrderConfirmationMode_ByBarcode")]
		ByBarcode,

		[StringValue("S_Config_OrderConfirmationMode_ByCreditCard")]
		ByCreditCard,

		[StringValue("SLServer")]
		SLServer
	}
}
