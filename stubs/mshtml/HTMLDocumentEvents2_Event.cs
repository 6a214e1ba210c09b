// Stand-in for mshtml's HTMLDocumentEvents2_Event (COM interop of the Internet Explorer HTML
// document, not under Mono): the document's click event, the one member the callers use.
namespace mshtml
{
    public delegate bool HTMLDocumentEvents2_onclickEventHandler(IHTMLEventObj pEvtObj);

    public interface HTMLDocumentEvents2_Event
    {
        event HTMLDocumentEvents2_onclickEventHandler onclick;
    }
}
