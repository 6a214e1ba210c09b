namespace ValnoRa.DiLand.OrderCreation.Controls
{

	/// <summary>The result of the user interaction with the printing window control.</summary>
	public enum PrintingOrderViewErrorControlResult
	{
		/// <summary>Retry.</summary>
		Retry,
		/// <summary>The user selected to cancel the order.</summary>
		CancelOrder,
		/// <summary>The user where he wants to skip a product and proceed to next product in the order.</summary>
		SkipProducts
	}
}
