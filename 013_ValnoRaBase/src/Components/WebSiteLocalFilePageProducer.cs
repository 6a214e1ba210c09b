/*
 * Serves a file from disk and opens it again on every request. A file ending in .htm, in any
 * letter case, goes through TranslateStream, which fills in localized strings and the given
 * parameter placeholders. Every other file, .html included, is sent byte for byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace ValnoRa.Base.Components
{
    public class WebSiteLocalFilePageProducer : WebSitePageProducer
    {
        private readonly Dictionary<string, string> parameters;
        private readonly string path;

        public WebSiteLocalFilePageProducer(string path, Dictionary<string, string> parameters = null)
        {
            this.path = path;
            this.parameters = parameters;
        }

        public override void Produce(HttpListenerResponse response)
        {
            var extension = Path.GetExtension(path);

            // A missing or unreadable file makes File.OpenRead throw before any response is
            // written.
            using (var fs = File.OpenRead(path))
            {
                if (string.Equals(Path.GetExtension(path), ".htm", StringComparison.OrdinalIgnoreCase))
                {
                    var content = TranslateStream(fs, this.parameters);

                    WriteResponse(response, GetContentTypeByExtension(extension), content);
                }
                else
                {
                    byte[] result = null;

                    using (var ms = new MemoryStream())
                    {
                        // The whole file is read into memory so its length is known for the
                        // Content-Length header.
                        fs.CopyTo(ms);
                        result = ms.ToArray();
                    }

                    WriteResponse(response, GetContentTypeByExtension(extension), result);
                }
            }
        }
    }
}
