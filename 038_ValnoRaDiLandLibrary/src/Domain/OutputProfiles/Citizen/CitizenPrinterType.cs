namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen {
	/// <summary>
	/// Printer type of
	/// </summary>
	public enum CitizenPrinterType {

		/// <summary>
		/// All is 0 and so is the default. Unlike IxvonoPrinterType, there is no Duplex member.
		/// </summary>
		All = 0,
		SingleSide = 1
	}
}
