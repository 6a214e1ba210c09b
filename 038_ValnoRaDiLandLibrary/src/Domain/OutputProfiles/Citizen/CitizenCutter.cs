namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen {
	/// <summary>
	/// Cutter Mode of <see cref="CitizenOutputProfile"/>
	/// </summary>
	public enum CitizenCutter {
		/// <summary>
		/// Standard,duplex or single cut
		/// </summary>
		CUTTER_MODE_STANDARD = 0,

		/// <summary>
		/// Non scrap printing:duplex cut
		/// </summary>
		CUTTER_MODE_NONSCRAP = 1,

		/// <summary>
		/// 2 inch print paper cut
		/// </summary>
		CUTTER_MODE_2INCHCUT = 120,

		/// <summary>
		/// panorama print
		/// </summary>
		CUTTER_MODE_PANORAMA = 1000
	}
}
