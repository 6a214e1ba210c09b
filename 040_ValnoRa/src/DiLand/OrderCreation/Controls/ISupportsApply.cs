namespace ValnoRa.DiLand.OrderCreation.Controls
{
	/// <summary>
	/// A content that can be applied with OK and Cancel, and undoes its changes on Cancel.
	/// </summary>
	public interface ISupportsApply
	{
		void SupportsApplyCancel();

		bool SupportsApplyOkAndCancel();
	}
}
