/*
 * Holds a shared default sepia tint color for image effects.
 */
using System.Drawing;

namespace ValnoRa.Extensions.Atalasoft.DotImage
{
    public sealed class DotImageConsts
    {
        //RBG 162 138 101 = HTML a28a65
        public static readonly Color SepiaColor = Color.FromArgb(162, 138, 101);
    }
}
