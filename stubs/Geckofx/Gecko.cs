// Stand-in for the GeckoFX browser engine (its XULRunner runtime is not served): XPCOM starts
// without a runtime, its services forget nothing because nothing is kept, and the browser control
// loads and shows no page, so it raises no event.
using System;
using System.Windows.Forms;

namespace Gecko
{
	public static class Xpcom
	{
		public static bool IsInitialized { get; private set; }

		public static void Initialize(string binDirectory)
		{
			IsInitialized = true;
		}

		public static T GetService<T>(string contractId)
		{
			return (T)(object)new BrowserData();
		}

		private class BrowserData : nsIBrowserHistory, nsICookieManager
		{
			public void RemoveAllPages()
			{
			}

			public void RemoveAll()
			{
			}
		}
	}

	public interface nsIBrowserHistory
	{
		void RemoveAllPages();
	}

	public interface nsICookieManager
	{
		void RemoveAll();
	}

	public static class CookieManager
	{
		public static void Add(string host, string path, string name, string value, bool isSecure, bool isHttpOnly, bool isSession, long expiry)
		{
		}
	}

	public class GeckoWebBrowser : Control
	{
		public event EventHandler<GeckoNavigatedEventArgs> Navigated;

		public event EventHandler<GeckoCreateWindowEventArgs> CreateWindow;

		public void Navigate(string url)
		{
		}

		public void Stop()
		{
		}
	}

	public class GeckoNavigatedEventArgs : EventArgs
	{
		public GeckoNavigatedEventArgs(Uri uri)
		{
			Uri = uri;
		}

		public Uri Uri { get; private set; }
	}

	public class GeckoCreateWindowEventArgs : EventArgs
	{
		public bool Cancel { get; set; }
	}
}
