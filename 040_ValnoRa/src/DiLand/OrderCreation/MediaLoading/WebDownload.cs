using System;
using System.Net;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// A web client whose requests give up after the given milliseconds.
    /// </summary>
    public class WebDownload : WebClient
    {
        private readonly int timeout;

        public WebDownload(int timeout)
        {
            this.timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = this.timeout;
            return request;
        }
    }
}
