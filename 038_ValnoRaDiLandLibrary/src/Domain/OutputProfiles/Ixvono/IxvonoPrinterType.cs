namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono {
	/// <summary>
	/// Printer type of
	/// </summary>
	public enum IxvonoPrinterType {

		/// <summary>
		/// Duplex (2) has no counterpart in CitizenPrinterType.
		/// </summary>
		All=0,
		SingleSide=1,
		Duplex=2
	}
}
