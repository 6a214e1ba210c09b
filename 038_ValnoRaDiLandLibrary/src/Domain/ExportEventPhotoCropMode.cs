/*
 * Chooses how event photos are exported: as the original, the original with rotation, cropped, or
 * framed. Each member carries a StringValue key built from its own name, and Original is value 0.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
    public enum ExportEventPhotoCropMode
    {
        [StringValue("S_Config_ExportEventPhotoCropMode_Original")] Original,
        [StringValue("S_Config_ExportEventPhotoCropMode_OriginalWithRotation")] OriginalWithRotation,
        [StringValue("S_Config_ExportEventPhotoCropMode_Cropped")] Cropped,
        [StringValue("S_Config_ExportEventPhotoCropMode_Framed")] Framed
    }
}
