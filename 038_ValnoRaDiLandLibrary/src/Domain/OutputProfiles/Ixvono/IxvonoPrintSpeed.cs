namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono {
	/// <summary>
	/// PrintSpeed enumeration of <see cref="IxvonoOutputProfile"/>
	/// </summary>
	public enum IxvonoPrintSpeed {

		/// <summary>
		/// Normal speed
		/// </summary>
		Normal = 0,

		/// <summary>
		/// HighDensity speed
		/// </summary>
		HighDensity = 3
	}
}
