// Stand-in for mshtml's IHTMLElementCollection (COM interop of the Internet Explorer HTML document,
// not under Mono): the members the callers use.
using System.Collections;

namespace mshtml
{
    public interface IHTMLElementCollection : IEnumerable
    {
        object tags(object tagName);

        object item(object name, object index);
    }
}
