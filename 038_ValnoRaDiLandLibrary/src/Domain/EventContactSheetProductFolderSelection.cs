/*
 * Chooses whether the product folder for an event contact sheet is picked automatically or
 * manually; Automatic is value 0.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
    public enum EventContactSheetProductFolderSelection
    {
        [StringValue("S_Config_EventContactSheetProductFolderSelection_Automatic")] Automatic,
        [StringValue("S_Config_EventContactSheetProductFolderSelection_Manual")] Manual,
    }
}
