/*
 * Offers simplex and three duplex variants for document printing. All four StringValue keys use
 * the S_Config_Doc2PrintColor_ prefix.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
    public enum Doc2PrintSimplexDuplex
    {
        [StringValue("S_Config_Doc2PrintColor_Simplex")] Simplex,
        [StringValue("S_Config_Doc2PrintColor_Duplex")] Duplex,
        [StringValue("S_Config_Doc2PrintColor_DuplexShort")] DuplexShort,
        [StringValue("S_Config_Doc2PrintColor_DuplexLong")] DuplexLong,
    }
}
