namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen {
	/// <summary>
	/// Device IDs of <see cref="CitizenOutputProfile"/>
	/// </summary>
	public enum CitizenDeviceIDs {
		/// <summary>
		/// DILAND is 0 and so is the default value. The numbers differ from IxvonoDeviceIDs for the
		/// same names, for example DS820 is 5 here and 30 there.
		/// </summary>
		DILAND = 0,

		/// <summary>
		/// Support CY
		/// </summary>
		CY = 1,

		/// <summary>
		/// NonScrap
		/// </summary>
		DS620_DEF = 4,

		/// <summary>
		/// This is a network printer.
		/// </summary>
		DS820 = 5,

		/// <summary>
		/// Direct thermal Video Printer ,Low Power Fixed Resolution
		/// </summary>
		DP_QW410 = 6
	}
}
