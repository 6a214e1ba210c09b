/*
 * Defines int-backed enums for cutter mode, overcoat finish, device type and media size, with no
 * native imports or logic of their own.
 */
namespace ValnoRa.DiLand.Library.PrinterDrivers.FujiASK400
{
    /// <summary>
    /// Shares its names and values with the CsjCx2Sts CutterMode for the four common modes and adds
    /// CUTTER_MODE_SINGLECUT (2) and CUTTER_MODE_L2IMAGEPRINT (130). This enum is int-backed rather
    /// than UInt32-backed.
    /// </summary>
    public enum FujiCutter
    {
        CUTTER_MODE_STANDARD = 0,
        CUTTER_MODE_NONSCRAP = 1,
        CUTTER_MODE_SINGLECUT = 2,
        CUTTER_MODE_2INCHCUT = 120,
        CUTTER_MODE_L2IMAGEPRINT = 130,
        CUTTER_MODE_PANORAMA = 1000
    }

    /// <summary>
    /// Uses the same values as OvercoatFinish in the CsjCx2Sts namespace but has no MATTE2 or
    /// MATTE3, so 2 or 3 cast to this type has no name.
    /// </summary>
    public enum FujiOvercoat
    {
        OVERCOAT_FINISH_GLOSSY = 0,
        OVERCOAT_FINISH_MATTE1 = 1,
        OVERCOAT_FINISH_FINEMATTE = 21,
        OVERCOAT_FINISH_LUSTER = 22,
        OVERCOAT_FINISH_PMATTE11 = 101,
        OVERCOAT_FINISH_PMATTE12 = 121,
        OVERCOAT_FINISH_PMATTE13 = 122
    }

    // Device type
    public enum FujiDeviceIDs
    {
        ASK400 = 0
    }

    public enum FujiMediaSize
    {
        /// <summary>
        /// Null is -1, below every other member, so it can be told apart from any real size code.
        /// </summary>
        Null = -1,

        CSP_5x3 = 1,
        CSP_5x7 = 2,
        CSP_6x4 = 3,
        CSP_6x8 = 4,
        CSP_6x4x2 = 6,
        CSP_Lx2 = 7,
        CSP_PC_REWIND = 8,
        CSP_L_REWIND = 9,
        CSP_5x5 = 10,
        CSP_6x6 = 11,
        CSP_6x4P5 = 12,
        CSP_6x4P5x2 = 13,
        /// <summary>
        /// CSP_6x9 is 5 although it is listed after 14; declaration order does not follow numeric
        /// order.
        /// </summary>
        CSP_6x9 = 5,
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
        CSP_8x10_50 = 51,
        CSP_8x10_75 = 52,
        CSP_8x4x3Cut = 53,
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
        /// The 9000–9004 block sits far above every other code in this enum.
        /// </summary>
        VALNORA_CSP_4x4_ON_8x4 = 9000,
        VALNORA_CSP_6x4_ON_8x4 = 9001,
        VALNORA_CSP_2x6 = 9002,
        VALNORA_PCCR80 = 9003,
        VALNORA_UNKNOWN = 9004,

        /// <summary>
        /// Each cut-paper code is the matching base code plus 100: CSP_8x10 (31) becomes 131, and
        /// CSP_8x4x3Cut (53) becomes CSP_8x4x3_CutPaper (153).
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
        /// Each front duplex code adds 200 to the base code, as in 31 → 231 and 53 → 253.
        /// </summary>
        CSP_8x10_DuplexCutPaper_F = 231,
        CSP_8x12_DuplexCutPaper_F = 232,
        CSP_8x4_DuplexCutPaper_F = 233,
        CSP_8x5_DuplexCutPaper_F = 234,
        CSP_8x6_DuplexCutPaper_F = 235,
        CSP_8x8_DuplexCutPaper_F = 236,
        CSP_8x4x2_DuplexCutPaper_F = 237,
        CSP_8x5x2_DuplexCutPaper_F = 238,
        CSP_8x6x2_DuplexCutPaper_F = 239,
        CSP_8x4x3_DuplexCutPaper_F = 253,

        /// <summary>
        /// Each rear duplex code adds 300 to the base code, as in 31 → 331 and 53 → 353.
        /// </summary>
        CSP_8x10_DuplexCutPaper_R = 331,
        CSP_8x12_DuplexCutPaper_R = 332,
        CSP_8x4_DuplexCutPaper_R = 333,
        CSP_8x5_DuplexCutPaper_R = 334,
        CSP_8x6_DuplexCutPaper_R = 335,
        CSP_8x8_DuplexCutPaper_R = 336,
        CSP_8x4x2_DuplexCutPaper_R = 337,
        CSP_8x5x2_DuplexCutPaper_R = 338,
        CSP_8x6x2_DuplexCutPaper_R = 339,
        CSP_8x4x3_DuplexCutPaper_R = 353
    }
}
