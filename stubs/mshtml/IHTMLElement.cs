// Stand-in for mshtml's IHTMLElement (COM interop of the Internet Explorer HTML document, not under
// Mono): the members the callers use.
namespace mshtml
{
    public interface IHTMLElement
    {
        object getAttribute(string strAttributeName, int lFlags);

        void setAttribute(string strAttributeName, object AttributeValue, int lFlags);
    }
}
