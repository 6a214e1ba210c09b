/*
 * Serves a fixed string as text/html by passing the .htm extension.
 */
namespace ValnoRa.Base.Components
{
    public class WebSiteHtmlPageProducer : WebSiteContentPageProducer
    {
        public WebSiteHtmlPageProducer(string content)
            : base(".htm", content)
        { 
        }
    }
}
