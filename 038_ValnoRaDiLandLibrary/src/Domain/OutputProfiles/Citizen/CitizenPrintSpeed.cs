namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen {
	/// <summary>
	/// PrintSpeed enumeration of <see cref="CitizenOutputProfile"/>
	/// </summary>
	public enum CitizenPrintSpeed {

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
