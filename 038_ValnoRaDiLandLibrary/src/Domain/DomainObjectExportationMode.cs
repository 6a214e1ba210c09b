/*
 * Lists three ways a domain object can be exported: as a link, as an exported link, or in full.
 */
namespace ValnoRa.DiLand.Library.Domain
{
    public enum DomainObjectExportationMode
    {
        AsLink,
        AsExportedLink,
        FullObject,
    }
}
