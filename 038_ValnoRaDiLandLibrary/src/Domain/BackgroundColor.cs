/*
 * Defines fourteen background colour choices, each tagged through StringValue with an
 * S_Config_BackgroundColor_ key built from its member name. The members have no explicit numbers,
 * so their values follow declaration order: Default is 0 and Orange is 13. Inserting a member in
 * the middle shifts every later value, which matters wherever the number itself is stored.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
    public enum BackgroundColor
    {
        [StringValue("S_Config_BackgroundColor_Default")] Default,
        [StringValue("S_Config_BackgroundColor_Blue")] Blue,
        [StringValue("S_Config_BackgroundColor_Brown")] Brown,
        [StringValue("S_Config_BackgroundColor_Green")] Green,
        [StringValue("S_Config_BackgroundColor_Pink")] Pink,
        [StringValue("S_Config_BackgroundColor_Purple")] Purple,
        [StringValue("S_Config_BackgroundColor_Red")] Red,
        [StringValue("S_Config_BackgroundColor_DarkGrey")] DarkGrey,
        [StringValue("S_Config_BackgroundColor_Teal")] Teal,
        [StringValue("S_Config_BackgroundColor_Lime")] Lime,
        [StringValue("S_Config_BackgroundColor_Magenta")] Magenta,
        [StringValue("S_Config_BackgroundColor_Mango")] Mango,
        [StringValue("S_Config_BackgroundColor_DarkBlue")] DarkBlue,
        [StringValue("S_Config_BackgroundColor_Orange")] Orange,
    }
}
