/*
 * Chooses whether a fitted image is left as is or gets white borders. Each choice has a
 * StringValue key.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
    public enum FitImageBehaviour
    {
        [StringValue("S_Config_FitImageBehaviour_LeaveOriginal")] LeaveOriginal,
        [StringValue("S_Config_FitImageBehaviour_ApplyWhiteBorders")] ApplyWhiteBorders
    }
}
