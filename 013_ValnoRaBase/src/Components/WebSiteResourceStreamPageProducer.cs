/*
 * Serves a resource embedded in the running WPF application, looked up by its URI through
 * Application.GetResourceStream on each request. The extension of the URI path decides the route.
 * A .htm resource, in any case, goes through TranslateStream with localization only, since no
 * parameters are passed. Anything else is copied out unchanged. Both routes take the content type
 * from that same extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows;

namespace ValnoRa.Base.Components
{
    public class WebSiteResourceStreamPageProducer : WebSitePageProducer
    {
        private readonly Uri uri;

        public WebSiteResourceStreamPageProducer(Uri uri)
        {
            this.uri = uri;
        }

        public override void Produce(HttpListenerResponse response)
        {
            var extension = Path.GetExtension(this.uri.AbsolutePath);

            if (string.Equals(extension, ".htm", StringComparison.OrdinalIgnoreCase))
            {
                this.ProduceText(response);
            }
            else
            {
                var streamInfo = Application.GetResourceStream(this.uri);

                byte[] result = null;

                using (var ms = new MemoryStream())
                {
                    // The resource is copied into memory so its full length is known before the
                    // headers are written.
                    streamInfo.Stream.CopyTo(ms);
                    result = ms.ToArray();
                }
                
                WriteResponse(response, GetContentTypeByExtension(extension), result);
            }
        }

        private void ProduceText(HttpListenerResponse response)
        {
            var extension = Path.GetExtension(this.uri.AbsolutePath);
            
            var streamInfo = Application.GetResourceStream(this.uri);

            var bytes = this.TranslateStream(streamInfo.Stream);
            WriteResponse(response, GetContentTypeByExtension(extension), bytes);
        }
    }
}
