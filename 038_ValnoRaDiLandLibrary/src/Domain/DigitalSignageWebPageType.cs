/*
 * Names the source of a digital signage web page: an external link or an MHT file.
 */
namespace ValnoRa.DiLand.Library.Domain
{
    public enum DigitalSignageWebPageType
    {
        ExternalLink,
        MhtFile
    }
}
