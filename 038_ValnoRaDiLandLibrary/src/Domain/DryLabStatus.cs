/*
 * Lists five dry lab states in declared order, starting with Processed as value 0.
 */
namespace ValnoRa.DiLand.Library.Domain
{
    public enum DryLabStatus
    {
        Processed,
        Ready,
        Paused,
        Processing,
        Error,
    }
}
