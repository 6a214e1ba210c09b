/*
 * Serves a fixed string as text/plain by passing the .txt extension.
 */
namespace ValnoRa.Base.Components
{
    public class WebSitePlainTextPageProducer : WebSiteContentPageProducer
    {
        public WebSitePlainTextPageProducer(string content)
            : base(".txt", content)
        {
        }
    }
}
