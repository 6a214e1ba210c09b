using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using ValnoRa.Base.Workers;

namespace ValnoRa.Base.Components
{
	/// <summary>
	/// Serves each web site on its port (all host names) until stopped; every request is handled
	/// on the thread pool.
	/// </summary>
	public class WebServer : WorkerBase
	{
		private readonly IDictionary<int, WebSite> webSites;
		private readonly List<HttpListener> listeners = new List<HttpListener>();

		public WebServer(IDictionary<int, WebSite> webSites)
		{
			this.webSites = webSites;
		}

		public static bool IsSupported
		{
			get { return HttpListener.IsSupported; }
		}

		protected override void OnStart()
		{
			foreach (var webSite in webSites)
			{
				var listener = new HttpListener();
				listener.Prefixes.Add(string.Format("http://+:{0}/", webSite.Key));
				try
				{
					listener.Start();
				}
				catch (HttpListenerException e)
				{
					Logger.Error(e);
					continue;
				}
				listeners.Add(listener);
				var site = webSite.Value;
				new Thread(() => Listen(listener, site)) { IsBackground = true }.Start();
			}
		}

		protected override void OnRequestStop()
		{
			foreach (var listener in listeners)
			{
				listener.Close();
			}
			listeners.Clear();
		}

		private void Listen(HttpListener listener, WebSite site)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(state =>
				{
					try
					{
						site.ProcessRequest(context);
					}
					catch (Exception e)
					{
						Logger.Error(e);
						context.Response.Abort();
					}
				});
			}
		}
	}
}
