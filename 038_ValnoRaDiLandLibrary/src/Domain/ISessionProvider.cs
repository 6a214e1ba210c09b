/*
 * Exposes the DevExpress XPO Session that an implementer works with.
 */
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    public interface ISessionProvider
    {
        Session Session { get; }
    }
}
