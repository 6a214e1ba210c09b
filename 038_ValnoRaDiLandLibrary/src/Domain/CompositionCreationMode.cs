/*
 * Chooses whether compositions are created automatically or manually; Auto is value 0.
 */
namespace ValnoRa.DiLand.Library.Domain
{
    public enum CompositionCreationMode
    {
        Auto,
        Manual,
    }
}
