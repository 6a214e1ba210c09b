/*
 * Collects the photos a Twitter user posted, using OAuth 1.0 through the OAuthMyspace helper built
 * from the key pair passed to the constructor. GetLoginUri obtains a request token and keeps its
 * secret. Login trades the callback token and verifier for an access token and secret, and
 * GetAlbums signs a timeline request with them. Every photo found goes into one album named media.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ValnoRa.Base.Web;

namespace ValnoRa.DiLand.SocialNetworks
{
    public class TwitterSocialNetwork : ValnoRa.DiLand.SocialNetworks.SocialNetwork
    {
        private readonly OAuthMyspace oauth;
        /// <summary>
        /// Two public key pairs are offered for callers to pass to the constructor; the class
        /// itself uses only the pair it is given.
        /// </summary>
        public const string AppID = "YOUR_TWITTER_APP_ID";
        public const string AppSecret = "YOUR_TWITTER_APP_SECRET";
        public const string LanrenexAppID = "YOUR_LANRENEX_TWITTER_APP_ID";
        public const string LanrenexAppSecret = "YOUR_LANRENEX_TWITTER_APP_SECRET";
        const string urlRequestToken = "https://api.twitter.com/oauth/request_token";
        const string urlAToken = "https://api.twitter.com/oauth/access_token";
        const string urlAuthorize = "https://api.twitter.com/oauth/authenticate";
        const string urlREST = "https://api.twitter.com/1.1";
        const string urlRedirect = "http://www.vendor.example";
        /// <summary>
        /// tokenSecret1 holds the request-token secret from GetLoginUri for Login; aToken and
        /// tokenSecret4 hold the access credentials that Login stores for GetAlbums.
        /// </summary>
        string aToken = String.Empty, tokenSecret1 = String.Empty, tokenSecret4 = String.Empty;

        public TwitterSocialNetwork(string appID, string appSecret)
        {
            this.oauth = new OAuthMyspace(appID, appSecret);
        }

        public static Uri GetSuccessUri()
        {
            return new Uri(urlRedirect);
        }

        public override ICollection<SocialNetworkAlbum> GetAlbums()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // A single timeline request for up to 999 tweets, leaving out replies and retweets and
            // trimming the user object; no further pages are fetched.
            parameters.Add("count", "999");
            parameters.Add("exclude_replies", "true");
            parameters.Add("trim_user", "true");
            parameters.Add("include_rts", "false");
            string url = oauth.GetAccessTokenUrl("https://api.twitter.com/1.1/statuses/user_timeline.json", aToken, tokenSecret4, parameters);
            var webReq = new WebClient();
            string json = webReq.DownloadString(url);
            JsonObject root = JsonObject.CreateFromString(json);
            SocialNetworkAlbum album = new SocialNetworkAlbum("media");
            for (int i = 0; i < root.Array.Length; i++)
            {
                // Tweets without an entities.media list are skipped, and within that list only
                // photo items are kept.
                if (root.Array[i].Dictionary["entities"].Dictionary.ContainsKey("media"))
                {
                    JsonObject media = root.Array[i].Dictionary["entities"].Dictionary["media"];
                    for (int j = 0; j < media.Array.Length; j++)
                    {
                        string type = media.Array[j].Dictionary["type"].String;
                        if (type != "photo")
                            continue;

                        // Named from the tweet's position, so two photos in the fifth tweet both
                        // become 0005.
                        UriBasedSocialNetworkPhoto photo = new UriBasedSocialNetworkPhoto((i + 1).ToString("0000"), 0, 0);

                        string urlbase = media.Array[j].Dictionary["media_url_https"].String;
                        JsonObject sizes = media.Array[j].Dictionary["sizes"];
                        // Each size except thumb becomes a URI made by appending a colon and the
                        // size key, ranked by that size's width. For example, key large with w
                        // 1024 gives media_url_https plus :large at rank 1024.
                        for (int k = 0; k < sizes.Dictionary.Keys.Count; k++)
                        {
                            var key = sizes.Dictionary.Keys.ElementAt(k);
                            if (key == "thumb")
                                continue;

                            photo.AddPhotoUri(new Uri(urlbase + ":" + key), (int)sizes.Dictionary[key].Dictionary["w"].Integer);
                        }
                        album.Photos.Add(photo);
                    }
                }
            }
            return new SocialNetworkAlbum[] { album };
        }

        public Uri GetLoginUri()
        {
            string url = oauth.GetRequestTokenUrl(urlRequestToken);
            var webReq = new WebClient();
            string html = webReq.DownloadString(url);
            System.Collections.Specialized.NameValueCollection qscoll = System.Web.HttpUtility.ParseQueryString(html);
            string requestToken = qscoll["oauth_token"];
            tokenSecret1 = qscoll["oauth_token_secret"];

            string retorno = oauth.GetAuthorizeUrl(urlAuthorize, requestToken, tokenSecret1, urlRedirect);
            return new Uri(retorno);
        }

        public bool Login(Uri loginResultUri)
        {
            System.Collections.Specialized.NameValueCollection qscoll = System.Web.HttpUtility.ParseQueryString(loginResultUri.Query);
            string requestToken = qscoll["oauth_token"];
            string verifier = qscoll["oauth_verifier"];

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // The verifier from the callback goes into the signed exchange together with the
            // request token and the secret kept by GetLoginUri.
            parameters.Add("oauth_verifier", verifier);
            string urlforaccesstoken = oauth.GetAccessTokenUrl(urlAToken, requestToken, tokenSecret1, parameters);
            var wreq = new WebClient();

            string accessTokenCBData = wreq.DownloadString(urlforaccesstoken);
            qscoll = System.Web.HttpUtility.ParseQueryString(accessTokenCBData);
            // The reply is a query-string body; its token and secret replace the stored access
            // credentials.
            tokenSecret4 = qscoll["oauth_token_secret"];
            aToken = qscoll["oauth_token"];
            return true;
        }

        public override void Logout()
        {
            tokenSecret1 = string.Empty;
            tokenSecret4 = string.Empty;
            aToken = String.Empty;
            // Cookies for both host forms are removed so a new login starts without the old
            // session.
            ValnoRa.DiLand.SocialNetworks.WebCookiesHelper.DeleteAllCookie(new Uri("https://www.twitter.com"));
            ValnoRa.DiLand.SocialNetworks.WebCookiesHelper.DeleteAllCookie(new Uri("https://twitter.com"));
        }
    }
}
