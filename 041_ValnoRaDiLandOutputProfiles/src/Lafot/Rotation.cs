/*
 * Codes for the Lafot RotationType setting, matched in UpdateImage to decide image rotation.
 */
namespace ValnoRa.DiLand.OutputProfiles.Lafot
{
    internal sealed class Rotation
    {
        internal const int None = 0;
        internal const int ByProduct = 1;
        internal const int Horizontal = 2;
        internal const int Vertical = 3;

        private Rotation() { }
    }
}
