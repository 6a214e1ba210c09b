/*
 * Sends the same fixed byte buffer on every request, with a content type chosen from the given
 * extension. The string constructor stores its text as UTF-8 bytes.
 */
using System.Net;
using System.Text;

namespace ValnoRa.Base.Components
{
    public class WebSiteContentPageProducer : WebSitePageProducer
    {
        private byte[] content;
        private string extension;

        public WebSiteContentPageProducer(string extension, byte[] content)
        {
            this.extension = extension;
            this.content = content;
        }

        public WebSiteContentPageProducer(string extension, string content)
            : this(extension, Encoding.UTF8.GetBytes(content))
        {
        }

        public override void Produce(HttpListenerResponse response)
        {
            // The array is never changed, so one instance can answer any number of requests.
            WriteResponse(response, GetContentTypeByExtension(extension), this.content);
        }
    }
}
