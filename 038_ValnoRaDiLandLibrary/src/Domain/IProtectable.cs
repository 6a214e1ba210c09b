/*
 * Internal contract to protect, unprotect, or pick either one from the implementer's status.
 */
namespace ValnoRa.DiLand.Library.Domain
{
    interface IProtectable
    {
        void Protect();
        void Unprotect();
        void ProtectOrUnprotectByStatus();
    }
}
