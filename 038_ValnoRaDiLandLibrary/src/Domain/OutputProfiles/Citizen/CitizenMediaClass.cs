namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen {
	/// <summary>
	/// Media class of <see cref="CitizenOutputProfile"/>
	/// </summary>
	public enum CitizenMediaClass {
		/// <summary>
		/// Unknown class
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Is a RX class of <see cref="CitizenOutputProfile"/>
		/// </summary>
		RX,

		/// <summary>
		/// Is a HQL class of <see cref="CitizenOutputProfile"/>
		/// </summary>
		HQL,

		/// <summary>
		/// Is a HDM class of <see cref="CitizenOutputProfile"/>
		/// </summary>
		HDM
	}
}
