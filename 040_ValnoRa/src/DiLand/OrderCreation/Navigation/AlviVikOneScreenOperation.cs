namespace ValnoRa.DiLand.OrderCreation.Navigation
{
	/// <summary>
	/// Possible AlviVikOneScreenOperation
	/// </summary>
	public enum AlviVikOneScreenOperation
	{
		/// <summary>
		/// No operation at all
		/// </summary>
		None,
		/// <summary>
		/// Edit data
		/// </summary>
		Edit = 1,
		/// <summary>
		/// Execute biometric check
		/// </summary>
		BiometricCheck = 2,
		/// <summary>
		/// Preview the document
		/// </summary>
		Preview = 3,
		/// <summary>
		/// Print the document
		/// </summary>
		Print = 4
	}
}
