/*
 * Sets flexible products as disabled, or as enabled with a single or a double white border. Each
 * member has a StringValue key.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
    public enum FlexibleProductsMode
    {
        [StringValue("S_Config_FlexibleProductsMode_Disabled")] Disabled,
        [StringValue("S_Config_FlexibleProductsMode_SingleWhiteBorder")] SingleWhiteBorder,
        [StringValue("S_Config_FlexibleProductsMode_DoubleWhiteBorder")] DoubleWhiteBorder,
    }
}
