namespace ValnoRa.Base.Utils {
	using System;
	using System.Net;

	/// <summary>
	/// A WebClient whose requests time out after the given milliseconds.
	/// </summary>
	public class WebClientWithTimeout : WebClient {
		private readonly int timeout;

		public WebClientWithTimeout(int timeout) {
			this.timeout = timeout;
		}

		protected override WebRequest GetWebRequest(Uri address) {
			var request = base.GetWebRequest(address);
			request.Timeout = timeout;
			return request;
		}
	}
}
