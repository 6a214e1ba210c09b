/*
 * Two release modes; OrderRelease borrows the S_Config_OrderConfirmationMode_OrderRelease key, as
 * DiLandWebOrderReleaseMode does.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	public enum SolnovexOrderReleaseMode
	{
		[StringValue("S_Config_SolnovexOrderReleaseMode_VerifyPayment")]
		VerifyPayment,

		[StringValue("S_Config_OrderConfirmationMode_OrderRelease")]
		OrderRelease
	}
}
