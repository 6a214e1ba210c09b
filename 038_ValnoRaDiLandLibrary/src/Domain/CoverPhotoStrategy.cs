/*
 * Chooses between moving the cover photo itself to first position or moving a clone there.
 */
namespace ValnoRa.DiLand.Library.Domain
{
    public enum CoverPhotoStrategy
    {
        MoveToFirstPosition,
        CloneAndMoveToFirstPosition,
    }
}
