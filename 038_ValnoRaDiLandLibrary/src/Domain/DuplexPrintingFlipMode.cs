/*
 * Chooses whether duplex pages flip on the long or the short edge, each tagged with a StringValue
 * key.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
    public enum DuplexPrintingFlipMode
    {
        [StringValue("S_Config_DuplexPrintingFlipMode_OnLongEdge")] OnLongEdge,
        [StringValue("S_Config_DuplexPrintingFlipMode_OnShortEdge")] OnShortEdge
    }
}
