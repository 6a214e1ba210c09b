/*
 * Chooses whether filling an image crops it always, only if changed, or never. Each choice has a
 * StringValue key.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
    public enum FillImageBehaviour
    {
        [StringValue("S_Config_FillImageBehaviour_Crop")] Crop,
        [StringValue("S_Config_FillImageBehaviour_CropOnlyIfChanged")] CropOnlyIfChanged,
        [StringValue("S_Config_FillImageBehaviour_Never")] Never
    }
}
