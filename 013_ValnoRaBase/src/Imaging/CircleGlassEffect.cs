using System.Windows.Media.Effects;

namespace ValnoRa.Base.Imaging
{
    /// <summary>
    /// The magnifier's glass effect. Stand-in: no compiled pixel shader ships with the code, so
    /// the effect carries none and the magnifier is drawn plain.
    /// </summary>
    public class CircleGlassEffect : ShaderEffect
    {
    }
}
