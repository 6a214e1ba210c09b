// Stand-in for mshtml's IHTMLEventObj (COM interop of the Internet Explorer HTML document, not under
// Mono): the callers only name the type.
namespace mshtml
{
    public interface IHTMLEventObj
    {
    }
}
