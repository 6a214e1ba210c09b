namespace ValnoRa.Base
{
    using System;
    using System.Net;

    /// <summary>
    /// A WebClient whose requests give up after the given number of milliseconds.
    /// </summary>
    public class WebClientEx : WebClient
    {
        private readonly int timeout;

        public WebClientEx(int timeout)
        {
            this.timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            request.Timeout = timeout;
            return request;
        }
    }
}
