// Stand-in for mshtml's HTMLDocumentClass (COM interop of the Internet Explorer HTML document, not
// under Mono): only a browser makes one, so it is abstract, with the members the callers use.
namespace mshtml
{
    public abstract class HTMLDocumentClass
    {
        public abstract IHTMLElementCollection all { get; }

        public abstract IHTMLElementCollection getElementsByTagName(string v);
    }
}
