/*
 * Lists the ways an order can be confirmed or released, 23 members running from None at 0 to
 * ThreePayTerminal at 22, with values following declaration order.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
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

		/// <summary>
		/// SLServer is labelled with the literal text SLServer rather than with an S_Config key
		/// like its labelled neighbours.
		/// </summary>
		[StringValue("SLServer")]
		SLServer,

		[StringValue("S_Config_OrderConfirmationMode_LocalPaymentConfirmation")]
		LocalPaymentConfirmation,

		[StringValue("S_Config_OrderConfirmationMode_Payment")]
		Payment,

		[StringValue("S_Config_OrderConfirmationMode_CloseKisOrder")]
		CloseKisOrder,

		[StringValue("S_Config_OrderConfirmationMode_FromLocalApplication")]
		FromLocalApplication,

		[StringValue("S_Config_OrderConfirmationMode_FromLocalApplicationWithPrintOrderProcess")]
		FromLocalApplicationWithPrintOrderProcess,

		[StringValue("S_Config_OrderConfirmationMode_OkAndDeliver")]
		OkAndDeliver,

		[StringValue("S_Config_OrderConfirmationMode_OkAndDeliverAndPrintA4")]
		OkAndDeliverAndPrintA4,

		[StringValue("S_Config_OrderConfirmationMode_OkAndPrintA4")]
		OkAndPrintA4,

		[StringValue("S_Config_OrderConfirmationMode_SimulatePayment")]
		SimulatePayment,

		[StringValue("S_Config_OrderConfirmationMode_WaitForCardPaymentWithPrintOrderProcess")]
		WaitForCardPaymentWithPrintOrderProcess,

		[StringValue("S_Config_OrderConfirmationMode_ConfirmOrderPrinting")]
		ConfirmOrderPrinting,

		[StringValue("S_Config_OrderConfirmationMode_Automatic")]
		Automatic,

		/// <summary>
		/// Default (20), PayPalTerminal (21) and ThreePayTerminal (22) carry no StringValue label,
		/// unlike every member before them. Anything that lists or displays these modes through
		/// their labels finds no text for these three.
		/// </summary>
		Default,

		PayPalTerminal,

		ThreePayTerminal
	}
}
