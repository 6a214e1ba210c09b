using System;
using System.Net;

namespace ValnoRa.Base.Components
{
	/// <summary>
	/// A page whose content the given function produces.
	/// </summary>
	public class RelayWebSitePage : WebSitePage
	{
		private readonly Func<HttpListenerRequest, WebSitePageProducer> producerFunc;

		public RelayWebSitePage(string path, Func<HttpListenerRequest, WebSitePageProducer> producerFunc)
			: base(path)
		{
			this.producerFunc = producerFunc;
		}

		public override WebSitePageProducer GetProducer(HttpListenerRequest request)
		{
			return producerFunc(request);
		}
	}
}
