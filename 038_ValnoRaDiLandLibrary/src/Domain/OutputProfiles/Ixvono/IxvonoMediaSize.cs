/*
 * Media size codes, with Null at -1 for no size. Cut-paper and duplex variants reuse a base code
 * shifted by a hundred, and VALNORA_ codes lie above 9000. Members are not declared in numeric
 * order, so compare them by value, not by position.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono {
	/// <summary>
	/// Media size of <see cref="IxvonoOutputProfile"/>
	/// </summary>
	 public enum IxvonoMediaSize
	{
		/// <summary>
		/// Undefined media size
		/// </summary>
		Null	 =	-1,
		/// <summary>
		/// Codes 1 to 14 form the first block, and 15 to 30 are unused.
		/// </summary>
		CSP_5x3			= 1,
		CSP_5x7			= 2,
		CSP_6x4			= 3,
		CSP_6x8			= 4,
		CSP_6x9			= 5,
		CSP_6x4x2		= 6,
		CSP_Lx2			= 7,
		CSP_PC_REWIND	= 8,
		CSP_L_REWIND	= 9,
		CSP_5x5			= 10,
		CSP_6x6			= 11,
		CSP_6x4P5		= 12,
		CSP_6x4P5x2		= 13,
		CSP_6x4P5_REWIND= 14,
		/// <summary>
		/// Codes 31 to 53 are the base codes that the 100, 200 and 300 series below build on.
		/// </summary>
		CSP_8x10		= 31,
		CSP_8x12		= 32,
		CSP_8x4			= 33,
		CSP_8x5			= 34,
		CSP_8x6			= 35,
		CSP_8x8			= 36,
		CSP_8x4x2		= 37,
		CSP_8x5x2		= 38,
		CSP_8x6x2		= 39,
		CSP_8x5_8x4		= 40,
		CSP_8x6_8x4		= 41,
		CSP_8x6_8x5		= 42,
		CSP_8x8_8x4		= 43,
		CSP_8x4x3		= 44,
		CSP_A4_LENGTH	= 45,		//A4ロング (A4＋91mm)
		CSP_8x7			= 46,
		CSP_8x9			= 47,
		CSP_8x4_REWIND	= 48,
		CSP_8x5_REWIND	= 49,
		CSP_8x6_REWIND	= 50,
		CSP_8x10_50		= 51,
		CSP_8x10_75		= 52,
		CSP_8x4x3Cut	= 53,
		/// <summary>
		/// After 54 to 59 the numbering jumps to 71 to 80, so 60 to 70 are unused.
		/// </summary>
		CSP_4x4			= 54,
		CSP_4x6			= 55,
		CSP_4x8			= 56,
		CSP_4P5x4P5		= 57,
		CSP_4P5x6		= 58,
		CSP_4P5x8		= 59,
		CSP_A5			= 71,
		CSP_A5x2		= 72,
		CSP_A5_REWIND	= 73,
		CSP_A4x5		= 74,
		CSP_A4x6		= 75,
		CSP_A4x8		= 76,
		CSP_A4x10		= 77,
		CSP_A4			= 78,
		CSP_A4x5x2		= 79,
		CSP_A4x5_REWIND	= 80,
		/// <summary>
		/// The 9000 range holds VALNORA_ codes. 9000 to 9006 match CitizenMediaSize where the
		/// names match.
		/// </summary>
		VALNORA_CSP_4x4_ON_8x4 = 9000,
		VALNORA_CSP_6x4_ON_8x4 = 9001,
		VALNORA_CSP_2x6        = 9002,
		VALNORA_PCCR80         = 9003,
		VALNORA_UNKNOWN        = 9004,
		VALNORA_CSP_2x4        = 9005,
		VALNORA_CSP_2x4P5        = 9006,

		/// <summary>
		/// These VALNORA_ codes are 9000 plus a base. For example, CSP_8x10_50 is 51 and
		/// VALNORA_CSP_8x10_50 is 9051.
		/// </summary>
		VALNORA_CSP_8x6_50=9030,
		VALNORA_CSP_8x10_50=9051,
		VALNORA_CSP_8x10_75=9052,
		VALNORA_CSP_3_9x4x2_ON_8x4=9053,
		VALNORA_CSP_3_9x6x2_ON_8x6=9054,
		VALNORA_CSP_3_9x8x2_ON_8x8=9055,
		/// <summary>
		/// Cut-paper codes are the base plus 100: CSP_8x10 is 31, so CSP_8x10_CutPaper is 131.
		/// Likewise 153 follows CSP_8x4x3Cut at 53.
		/// </summary>
		CSP_8x10_CutPaper = 131,
		CSP_8x12_CutPaper = 132,
		CSP_8x4_CutPaper = 133,
		CSP_8x5_CutPaper = 134,
		CSP_8x6_CutPaper = 135,
		CSP_8x8_CutPaper = 136,
		CSP_8x4x2_CutPaper = 137,
		CSP_8x5x2_CutPaper = 138,
		CSP_8x6x2_CutPaper = 139,
		CSP_8x4x3_CutPaper = 153,
		/// <summary>
		/// Front duplex codes are the base plus 200, and the rear codes below are the base plus
		/// 300. The _50 and _75 variants use 30, 51 and 52 as bases.
		/// </summary>
		CSP_8x6_50_DuplexCutPaper_F = 230,
		CSP_8x10_DuplexCutPaper_F = 231,
		CSP_8x12_DuplexCutPaper_F = 232,
		CSP_8x4_DuplexCutPaper_F = 233,
		CSP_8x5_DuplexCutPaper_F = 234,
		CSP_8x6_DuplexCutPaper_F = 235,
		CSP_8x8_DuplexCutPaper_F = 236,
		CSP_8x4x2_DuplexCutPaper_F = 237,
		CSP_8x5x2_DuplexCutPaper_F = 238,
		CSP_8x6x2_DuplexCutPaper_F = 239,
		CSP_8x10_50_DuplexCutPaper_F = 251,
		CSP_8x10_75_DuplexCutPaper_F = 252,
		CSP_8x4x3_DuplexCutPaper_F = 253,
		CSP_8x6_50_DuplexCutPaper_R = 330,
		CSP_8x10_DuplexCutPaper_R = 331,
		CSP_8x12_DuplexCutPaper_R = 332,
		CSP_8x4_DuplexCutPaper_R = 333,
		CSP_8x5_DuplexCutPaper_R = 334,
		CSP_8x6_DuplexCutPaper_R = 335,
		CSP_8x8_DuplexCutPaper_R = 336,
		CSP_8x4x2_DuplexCutPaper_R = 337,
		CSP_8x5x2_DuplexCutPaper_R = 338,
		CSP_8x6x2_DuplexCutPaper_R = 339,
		CSP_8x10_50_DuplexCutPaper_R = 351,
		CSP_8x10_75_DuplexCutPaper_R = 352,
		CSP_8x4x3_DuplexCutPaper_R = 353,
		/// <summary>
		/// The VALNORA_ numbering resumes at 9056, right after 9055 above.
		/// </summary>
		VALNORA_CSP_5x7_ON_8x5 = 9056,
		VALNORA_CSP_8x8_LF = 9057,
		VALNORA_CSP_8x10_75_LF = 9058,
		VALNORA_CSP_8x12_LF = 9059,
		VALNORA_CSP_8x6_ON_8x8_LF = 9060,
		VALNORA_CSP_6x4_FOLDED_ON_8x8 = 9061,
		VALNORA_CSP_5x7_FOLDED_ON_8x10 = 9062,
		VALNORA_CSP_8x5_FOLDED_ON_8x10 = 9063,
		VALNORA_CSP_6x8_FOLDED_ON_8x12 = 9064
	}
}
