/*
 * Collects media-size codes as string constants: plain size pairs such as "6x4", plus a second set
 * that repeats the sizes starting with 8 with a trailing D. Being const, each value is copied into
 * the code that uses it, so changing one requires rebuilding its users.
 */
namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
    public static class IxvonoMediaSize
    {
        /// <summary>
        /// The name stops at 5x3 but the value is "5x3.5", and comparisons are made against the
        /// value.
        /// </summary>
        public const string CSP_5x3 = "5x3.5";
        public const string CSP_5x5 = "5x5";
        public const string CSP_5x7 = "5x7";
        public const string CSP_6x4 = "6x4";
        public const string CSP_6x6 = "6x6";
        public const string CSP_6x8 = "6x8";
        public const string CSP_6x9 = "6x9";
        public const string CSP_8x10 = "8x10";
        public const string CSP_8x12 = "8x12";
        public const string CSP_8x4 = "8x4";
        public const string CSP_8x5 = "8x5";
        public const string CSP_8x6 = "8x6";
        public const string CSP_8x8 = "8x8";

        public const string CSP_8x10_DUP = "8x10D";
        public const string CSP_8x12_DUP = "8x12D";
        public const string CSP_8x4_DUP = "8x4D";
        public const string CSP_8x5_DUP = "8x5D";
        public const string CSP_8x6_DUP = "8x6D";
        public const string CSP_8x8_DUP = "8x8D";
    }
}
