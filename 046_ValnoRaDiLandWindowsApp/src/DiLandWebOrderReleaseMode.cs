/*
 * Two web order release modes; OrderRelease borrows the
 * S_Config_OrderConfirmationMode_OrderRelease label key.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	public enum DiLandWebOrderReleaseMode
	{
		[StringValue("S_Config_WebOrderReleaseMode_VerifyPayment")]
		VerifyPayment,

		[StringValue("S_Config_OrderConfirmationMode_OrderRelease")]
		OrderRelease
	}
}
