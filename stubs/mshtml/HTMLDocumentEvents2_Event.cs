// Stand-in for mshtml's HTMLDocumentEvents2_Event (COM interop of the Internet Explorer HTML
// document, not under Mono): the callers only name the type.
namespace mshtml
{
    public interface HTMLDocumentEvents2_Event
    {
    }
}
