/*
 * Sends the client to another URL with an HTML page holding a zero-delay meta refresh, instead of
 * an HTTP redirect status.
 */
using System.Net;

namespace ValnoRa.Base.Components
{
    public class WebSiteRedirectPageProducer : WebSitePageProducer
    {
        private readonly string url;

        public WebSiteRedirectPageProducer(string url)
        {
            this.url = url;
        }

        public override void Produce(HttpListenerResponse response)
        {
            WriteResponse(response, "text/html", string.Format("<meta HTTP-EQUIV='REFRESH' content='0; url={0}'>", this.url));
        }
    }
}
