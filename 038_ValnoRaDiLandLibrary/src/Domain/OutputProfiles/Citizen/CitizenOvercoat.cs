namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen {
	/// <summary>
	/// Overcoat constants of <see cref="CitizenOutputProfile"/>
	/// </summary>
	public enum CitizenOvercoat {

		/// <summary>
		/// The values match IxvonoOvercoat member for member, so the two can be mapped by number.
		/// </summary>
		OVERCOAT_FINISH_GLOSSY = 0,
		OVERCOAT_FINISH_MATTE1 = 1,
		OVERCOAT_FINISH_FINEMATTE = 21,
		OVERCOAT_FINISH_LUSTER = 22,
		OVERCOAT_FINISH_PMATTE11 = 101,
		OVERCOAT_FINISH_PMATTE12 = 121,
		OVERCOAT_FINISH_PMATTE13 = 122
	}
}
