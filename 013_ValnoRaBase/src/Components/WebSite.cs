using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Components
{
	/// <summary>
	/// A web site served by the WebServer on one port: a request goes to the page with its path,
	/// else to OnDefault; no producer answers 404.
	/// </summary>
	public abstract class WebSite
	{
		protected WebSite()
		{
			Logger = LogManager.GetLogger(this);
		}

		public Logger Logger { get; set; }

		public void ProcessRequest(HttpListenerContext context)
		{
			var request = context.Request;
			var page = GetPages().FirstOrDefault(x => string.Equals(x.Path, request.Url.AbsolutePath, StringComparison.OrdinalIgnoreCase));
			var producer = page != null ? page.GetProducer(request) : OnDefault(request);
			if (producer == null)
			{
				context.Response.StatusCode = 404;
				context.Response.Close();
				return;
			}
			producer.Produce(context.Response);
		}

		protected abstract IEnumerable<WebSitePage> GetPages();

		protected virtual WebSitePageProducer OnDefault(HttpListenerRequest request)
		{
			return null;
		}
	}
}
