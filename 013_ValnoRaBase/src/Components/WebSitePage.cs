using System.Net;

namespace ValnoRa.Base.Components
{
	/// <summary>
	/// One page of a web site: the path it answers and the producer of its content.
	/// </summary>
	public abstract class WebSitePage
	{
		protected WebSitePage(string path)
		{
			Path = path;
		}

		public string Path { get; private set; }

		public abstract WebSitePageProducer GetProducer(HttpListenerRequest request);
	}
}
