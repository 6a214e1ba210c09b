using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace ValnoRa.DiLand.SocialNetworks
{
    /// <summary>
    /// Signs OAuth 1.0 GET requests (HMAC-SHA1, parameters in the query) with the application's
    /// consumer key and secret and, after login, the user's token and token secret.
    /// </summary>
    public class OAuthMyspace
    {
        readonly string consumerKey;
        readonly string consumerSecret;

        public OAuthMyspace(string consumerKey, string consumerSecret)
        {
            this.consumerKey = consumerKey;
            this.consumerSecret = consumerSecret;
        }

        public string GetAccessTokenUrl(string url, string token, string tokenSecret, Dictionary<string, string> parameters)
        {
            return Sign(url, token, tokenSecret, parameters);
        }

        public string GetAuthorizeUrl(string url, string requestToken, string tokenSecret, string callbackUrl)
        {
            return Sign(url, requestToken, tokenSecret, new Dictionary<string, string> { { "oauth_callback", callbackUrl } });
        }

        public string GetRequestTokenUrl(string url)
        {
            return Sign(url, null, null, null);
        }

        private string Sign(string url, string token, string tokenSecret, Dictionary<string, string> parameters)
        {
            var uri = new Uri(url);
            var all = new List<KeyValuePair<string, string>>();
            var query = HttpUtility.ParseQueryString(uri.Query);
            foreach (string key in query)
                all.Add(new KeyValuePair<string, string>(key, query[key]));
            if (parameters != null)
                all.AddRange(parameters);
            all.Add(new KeyValuePair<string, string>("oauth_consumer_key", consumerKey));
            all.Add(new KeyValuePair<string, string>("oauth_nonce", Guid.NewGuid().ToString("N")));
            all.Add(new KeyValuePair<string, string>("oauth_signature_method", "HMAC-SHA1"));
            all.Add(new KeyValuePair<string, string>("oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString(CultureInfo.InvariantCulture)));
            all.Add(new KeyValuePair<string, string>("oauth_version", "1.0"));
            if (!String.IsNullOrEmpty(token))
                all.Add(new KeyValuePair<string, string>("oauth_token", token));

            // RFC 5849: encoded pairs sorted by name then value, joined into the signature base.
            var encoded = all.Select(p => new { Key = Uri.EscapeDataString(p.Key), Value = Uri.EscapeDataString(p.Value ?? String.Empty) });
            string normalized = String.Join("&", encoded.OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
            string baseUrl = uri.GetLeftPart(UriPartial.Path);
            string signatureBase = "GET&" + Uri.EscapeDataString(baseUrl) + "&" + Uri.EscapeDataString(normalized);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Uri.EscapeDataString(consumerSecret) + "&" + Uri.EscapeDataString(tokenSecret ?? String.Empty))))
            {
                string signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
                return baseUrl + "?" + normalized + "&oauth_signature=" + Uri.EscapeDataString(signature);
            }
        }
    }
}
