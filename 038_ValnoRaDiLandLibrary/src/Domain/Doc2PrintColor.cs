/*
 * Chooses colour or monochrome document printing, each tagged with a StringValue key.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
    public enum Doc2PrintColor
    {
        [StringValue("S_Config_Doc2PrintColor_Color")] Color,
        [StringValue("S_Config_Doc2PrintColor_Monochrome")] Monochrome,
    }
}
