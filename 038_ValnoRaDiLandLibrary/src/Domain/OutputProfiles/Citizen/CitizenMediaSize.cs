namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen {
	/// <summary>
	/// Media size of <see cref="CitizenOutputProfile"/>
	/// </summary>
	 public enum CitizenMediaSize {
		/// <summary>
		/// Undefined media size
		/// </summary>
		Null = -1,
		/// <summary>
		/// The numbers match IxvonoMediaSize for the same names. Here 51 to 53 are absent, and vendor
		/// codes start at 9002.
		/// </summary>
		CSP_5x3 = 1,
		CSP_5x7 = 2,
		CSP_6x4 = 3,
		CSP_6x8 = 4,
		CSP_6x9 = 5,
		CSP_6x4x2 = 6,
		CSP_Lx2 = 7,
		CSP_PC_REWIND = 8,
		CSP_L_REWIND = 9,
		CSP_5x5 = 10,
		CSP_6x6 = 11,
		CSP_6x4P5 = 12,
		CSP_6x4P5x2 = 13,
		CSP_6x4P5_REWIND = 14,
		CSP_8x10 = 31,
		CSP_8x12 = 32,
		CSP_8x4 = 33,
		CSP_8x5 = 34,
		CSP_8x6 = 35,
		CSP_8x8 = 36,
		CSP_8x4x2 = 37,
		CSP_8x5x2 = 38,
		CSP_8x6x2 = 39,
		CSP_8x5_8x4 = 40,
		CSP_8x6_8x4 = 41,
		CSP_8x6_8x5 = 42,
		CSP_8x8_8x4 = 43,
		CSP_8x4x3 = 44,
		CSP_A4_LENGTH = 45,
		CSP_8x7 = 46,
		CSP_8x9 = 47,
		CSP_8x4_REWIND = 48,
		CSP_8x5_REWIND = 49,
		CSP_8x6_REWIND = 50,
		CSP_4x4 = 54,
		CSP_4x6 = 55,
		CSP_4x8 = 56,
		CSP_4P5x4P5 = 57,
		CSP_4P5x6 = 58,
		CSP_4P5x8 = 59,
		CSP_A5 = 71,
		CSP_A5x2 = 72,
		CSP_A5_REWIND = 73,
		CSP_A4x5 = 74,
		CSP_A4x6 = 75,
		CSP_A4x8 = 76,
		CSP_A4x10 = 77,
		CSP_A4 = 78,
		CSP_A4x5x2 = 79,
		CSP_A4x5_REWIND = 80,
		/// <summary>
		/// The 9000 range holds VALNORA_ codes that sit apart from the CSP_ codes. The same names
		/// carry the same numbers in IxvonoMediaSize.
		/// </summary>
		VALNORA_CSP_2x6 = 9002,
		VALNORA_UNKNOWN = 9004,
		VALNORA_CSP_2x4 = 9005,
		VALNORA_CSP_2x4P5 = 9006,
	}
}
