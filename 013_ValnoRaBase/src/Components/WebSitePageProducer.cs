/*
 * Base for producers that each write one complete HTTP response to an HttpListenerResponse.
 * Subclasses implement Produce and use the shared helpers. GetContentTypeByExtension maps an
 * extension to a MIME type. TranslateStream turns a stream of HTML into UTF-8 bytes with
 * localization keys and optional parameters replaced. WriteResponse sets the headers, writes the
 * body and closes the output stream, which ends the response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Xsl;
using static ValnoRa.Base.Lang;

namespace ValnoRa.Base.Components
{
    public abstract class WebSitePageProducer
    {
        public abstract void Produce(HttpListenerResponse response);

        /// <summary>
        /// Case is ignored through invariant lowercasing. Any extension not listed, or no extension
        /// at all, falls through to text/html, so .css is also sent as text/html.
        /// </summary>
        protected string GetContentTypeByExtension(string extension)
        {
            switch (extension.ToLower(System.Globalization.CultureInfo.InvariantCulture))
            {
                case ".bmp":
                    return "image/bmp";
                case ".gif":
                    return "image/gif";
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                case ".tiff":
                    return "image/tiff";
                case ".ico":
                    return "image/x-icon";
                case ".txt":
                    return "text/plain";
                case ".xml":
                    return "text/xml";
                case ".htm":
                case ".html":
                    return "text/html";
            }

            return "text/html";
        }


        /// <summary>
        /// The input must be seekable, because StreamToString reads it again from position zero as
        /// UTF-8. Disposing that reader also closes the caller's stream.
        /// </summary>
        protected byte[] TranslateStream(Stream inputStream, Dictionary<string, string> parameters = null)
        {
            byte[] result = null;

            using (var ms = new MemoryStream())
            {
                inputStream.CopyTo(ms);

                var content = StreamToString(inputStream);

                var replacements = new[]
                {
                    "S_WebSites_WiFiPhotoUpload_TouchHereToSend",
                    "S_WebSites_WiFiPhotoUpload_Uploading",
                    "S_WebSites_WiFiPhotoUpload_UploadPhotos",
                    "S_WebSites_WiFiPhotoUpload_TapTheButtonBelowToAddYourPhotos",
                    "S_WebSites_WiFiPhotoUpload_SelectPhotos",
                    "S_WebSites_WiFiDocumentUpload_UploadDocuments",
                    "S_WebSites_WiFiDocumentUpload_TapTheButtonBelowToAddYourDocuments",
                    "S_WebSites_WiFiDocumentUpload_SelectDocuments",
                    "S_WebSites_WiFiDocumentUpload_Uploading",
                    "S_WebSites_WiFiPhotoUpload_Cancel",
                    "S_WebSites_WiFiPhotoUpload_Print",
                    "S_WebSites_WiFiPhotoUpload_OrderCanceled",
                    "S_WebSites_WiFiPhotoUpload_OrderCompleted",
                    "S_WebSites_WiFiPhotoUpload_MaxNumberOfFilesInfo",
                    "S_WebSites_WiFiPhotoUpload_OrderCancelConfirmation",
                    "S_WebSites_WiFiPhotoUpload_OrderConfirmConfirmation",
                    "S_WebSites_WiFiPhotoUpload_Close",
                    "S_WebSites_WiFiPhotoUpload_Ok",
                    "S_WebSites_MaxNumberOfFilesWarning",
                    "S_WebSites_WiFiPhotoUpload_InstructionToSelectMultiplePhotos",
                    "S_WebSites_WiFiPhotoUpload_InstructionToSelectMultiplePhotosTitle",
                    "S_WebSites_WiFiPhotoUpload_OkDontShowAgain"
                };

                // Longer keys go first so that a key which begins another key is not replaced
                // inside it. Otherwise ..._InstructionToSelectMultiplePhotos would overwrite the
                // start of ..._InstructionToSelectMultiplePhotosTitle and leave a stray Title
                // behind.
                foreach (var replacement in replacements.OrderByDescending(x => x.Length))
                {
                    content = content.Replace(replacement, LocManager.GetString(replacement));
                }

                // Parameters are applied after localization, so a placeholder that appears inside
                // a localized string is filled as well.
                if (parameters != null && parameters.Count > 0)
                {
                    // Descending key order puts a key ahead of any key that is its prefix, so
                    // NAME_FULL is replaced before NAME.
                    foreach (var p in parameters.OrderByDescending(x => x.Key))
                    {
                        content = content.Replace(p.Key, p.Value);
                    }
                }

                // Encoding.UTF8.GetBytes writes no byte order mark.
                using (var resultStream = StringToStream(content))
                {
                    result = resultStream.ToArray();
                }
            }

            return result;
        }

        /// <summary>
        /// The headers go out with the first body bytes, so the type and length must be set before
        /// the write. Closing the stream ends the response, so this method can be called only once
        /// per response.
        /// </summary>
        protected void WriteResponse(HttpListenerResponse response, string contentType, byte[] content)
        {
            response.ContentType = contentType;
            response.ContentLength64 = content.Length;

            var responseStream = response.OutputStream;

            responseStream.Write(content, 0, content.Length);
            responseStream.Close();
        }

        protected void WriteResponse(HttpListenerResponse response, string contentType, string content)
        {
            WriteResponse(response, contentType, Encoding.UTF8.GetBytes(content));
        }

        private string StreamToString(Stream stream)
        {
            stream.Position = 0;
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private MemoryStream StringToStream(string src)
        {
            // convert string to stream
            var byteArray = System.Text.Encoding.UTF8.GetBytes(src);
            return new MemoryStream(byteArray);
        }
    }
}
