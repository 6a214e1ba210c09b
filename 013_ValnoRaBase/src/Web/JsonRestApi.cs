namespace ValnoRa.Base.Web
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Text;

	/// <summary>
	/// Calls a JSON REST service below a base address, with an OAuth access token sent as the
	/// access_token parameter or, with UseAuthorizationHeader, as a Bearer header.
	/// </summary>
	public class JsonRestApi
	{
		private readonly Uri baseUri;

		public JsonRestApi(Uri baseUri)
		{
			this.baseUri = baseUri;
			this.AccessToken = string.Empty;
		}

		public string AccessToken { get; set; }

		public bool UseAuthorizationHeader { get; set; }

		public JsonObject Get(string path, IDictionary<string, string> parameters = null)
		{
			return this.Send("GET", path, parameters, null, null);
		}

		public JsonObject Post(string path, IDictionary<string, string> values)
		{
			return this.Send("POST", path, null, "application/x-www-form-urlencoded", ToQueryString(values));
		}

		public JsonObject PostJson(string path, string json)
		{
			return this.Send("POST", path, null, "application/json", json);
		}

		private static string ToQueryString(IEnumerable<KeyValuePair<string, string>> values)
		{
			return string.Join("&", values.Select(v => Uri.EscapeDataString(v.Key) + "=" + Uri.EscapeDataString(v.Value)));
		}

		private JsonObject Send(string method, string path, IDictionary<string, string> parameters, string contentType, string body)
		{
			var query = new Dictionary<string, string>(parameters ?? new Dictionary<string, string>());
			if (!this.UseAuthorizationHeader && !string.IsNullOrEmpty(this.AccessToken))
			{
				query["access_token"] = this.AccessToken;
			}

			// Paths come with or without a leading slash, and may carry a query of their own.
			var url = this.baseUri.AbsoluteUri.TrimEnd('/') + (path.Length == 0 || path.StartsWith("/") ? path : "/" + path);
			if (query.Count > 0)
			{
				url += (url.Contains("?") ? "&" : "?") + ToQueryString(query);
			}

			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = method;
			if (this.UseAuthorizationHeader && !string.IsNullOrEmpty(this.AccessToken))
			{
				request.Headers.Add("Authorization", "Bearer " + this.AccessToken);
			}

			if (body != null)
			{
				request.ContentType = contentType;
				var bytes = Encoding.UTF8.GetBytes(body);
				using (var stream = request.GetRequestStream())
				{
					stream.Write(bytes, 0, bytes.Length);
				}
			}

			WebResponse response;
			try
			{
				response = request.GetResponse();
			}
			catch (WebException ex)
			{
				// A refused call answers with a JSON error, which the callers read like any answer.
				if (ex.Response == null)
				{
					throw;
				}

				response = ex.Response;
			}

			using (response)
			using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
			{
				return JsonObject.CreateFromString(reader.ReadToEnd());
			}
		}
	}
}
