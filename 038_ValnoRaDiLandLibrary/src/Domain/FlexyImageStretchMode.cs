/*
 * Names two stretch modes matching WPF's UniformToFill and Uniform, with UniformToFill as value 0.
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
    public enum FlexyImageStretchMode
    {
        [StringValue("S_Config_FlexyImageStretchMode_UniformToFill")] UniformToFill,
        [StringValue("S_Config_FlexyImageStretchMode_Uniform")] Uniform
    }
}
