/*
 * Reads Myspace photo albums over OAuth 1.0 with the OAuthMyspace helper, in a fixed order.
 * GetLoginUri fetches a request token and keeps its secret, Login swaps the callback token for an
 * access token and secret, and GetAlbums signs each REST call with those. GetAlbums lists the
 * albums, then pages through each album's media items and keeps only the images. Logout empties
 * all three token fields and removes the site's cookies.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.Web;

namespace ValnoRa.DiLand.SocialNetworks
{
    public class MyspaceSocialNetwork : ValnoRa.DiLand.SocialNetworks.SocialNetwork
    {
        private OAuthMyspace oauth = new OAuthMyspace("YOUR_MYSPACE_APP_ID", "YOUR_MYSPACE_APP_SECRET");
        const string appID = "YOUR_MYSPACE_APP_ID";
        const string appSecret = "YOUR_MYSPACE_APP_SECRET";
        const string urlRequestToken = "http://api.myspace.com/request_token";
        const string urlAToken = "http://api.myspace.com/access_token";
        const string urlAuthorize = "http://api.myspace.com/authorize";
        const string urlREST = "http://api.myspace.com/1.0";
        const string urlRedirect = "https://www.myspace.com";
        /// <summary>
        /// tokenSecret1 is the request-token secret set by GetLoginUri and used by Login; aToken
        /// and tokenSecret4 are the access token and secret set by Login and used by GetAlbums.
        /// </summary>
        string aToken = string.Empty,
            tokenSecret1 = string.Empty,
            tokenSecret4 = string.Empty;

        public MyspaceSocialNetwork()
        { }

        public static Uri GetSuccessUri()
        {
            return new Uri(MyspaceSocialNetwork.urlRedirect);
        }

        public override ICollection<SocialNetworkAlbum> GetAlbums()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // The same dictionary, with count 100, is reused for every media request. startIndex
            // is set through the indexer, so it overwrites the previous album's value instead of
            // throwing on a duplicate key.
            parameters.Add("count", 100.ToString());
            string url = oauth.GetAccessTokenUrl(urlREST + "/albums/@me/@self", this.aToken, this.tokenSecret4, parameters);
            var webReq = new WebClient();
            string json = webReq.DownloadString(url);
            List<SocialNetworkAlbum> retorno = new List<SocialNetworkAlbum>();
            JsonObject root = JsonObject.CreateFromString(json);
            for (int i = 0; i < root.Dictionary["entry"].Array.Length; i++)
            {
                var album = root.Dictionary["entry"].Array[i].Dictionary["album"];
                string albumId = album.Dictionary["id"].String;
                string albumName = album.Dictionary["caption"].String;
                BitmapImage cover = null;
                SocialNetworkAlbum socialAlbum = new SocialNetworkAlbum(albumName, null, cover);
                int numOmittedEntries = 0;

                // startIndex begins at 1 and grows by 100 per page, giving 1, 101 and 201 for
                // successive requests.
                int startIndex = 1;
                
                do
                {
                    parameters["startIndex"] = (startIndex).ToString();
                    url = oauth.GetAccessTokenUrl(urlREST + "/mediaItems/@me/@self/" + albumId, this.aToken, this.tokenSecret4, parameters);
                    webReq = new WebClient();
                    json = webReq.DownloadString(url);
                    JsonObject mediaItems = JsonObject.CreateFromString(json);
                    for (int j = 0; j < mediaItems.Dictionary["entry"].Array.Length; j++)
                    {
                        var mediaItem = mediaItems.Dictionary["entry"].Array[j].Dictionary["mediaItem"];

                        string type = mediaItem.Dictionary["type"].String.ToLower();
                        if (type != "image")
                            continue;
                        string id = mediaItem.Dictionary["id"].String;
                        
                        // Names come from the position within the current page, so the third entry
                        // becomes 0003. Numbering restarts on each page, and skipped non-image
                        // entries leave gaps.
                        UriBasedSocialNetworkPhoto photo = new UriBasedSocialNetworkPhoto((j+1).ToString("0000"), 0, 0);
                        // Only the media url is kept, ranked 0, and the photo size stays 0 by 0.
                        photo.AddPhotoUri(new Uri(mediaItem.Dictionary["url"].String), 0);                        
                        socialAlbum.Photos.Add(photo);
                    }
                    startIndex += 100;
                    // The next page is fetched only while the response reports no omitted entries.
                    numOmittedEntries = (int)mediaItems.Dictionary["numOmittedEntries"].Integer;
                }
                while (numOmittedEntries == 0); // == 0!
                retorno.Add(socialAlbum);
            }
            return retorno;
        }

        public Uri GetLoginUri()
        {
            string url = oauth.GetRequestTokenUrl(urlRequestToken);
            var webReq = new WebClient();
            string html = webReq.DownloadString(url);
            // The request-token reply is a query-string body, parsed here for the token and its
            // secret.
            System.Collections.Specialized.NameValueCollection qscoll = System.Web.HttpUtility.ParseQueryString(html);
            string requestToken = qscoll["oauth_token"];
            this.tokenSecret1 = qscoll["oauth_token_secret"];

            string retorno = oauth.GetAuthorizeUrl(urlAuthorize, requestToken, this.tokenSecret1, urlRedirect);
            return new Uri(retorno);
        }

        public bool Login(Uri loginResultUri)
        {
            System.Collections.Specialized.NameValueCollection qscoll = System.Web.HttpUtility.ParseQueryString(loginResultUri.Query);
            string requestToken = qscoll["oauth_token"];
            // Signs the exchange with the secret kept by GetLoginUri, so Login must run on the
            // same instance that built the login address.
            string urlforaccesstoken = oauth.GetAccessTokenUrl(urlAToken, requestToken, this.tokenSecret1, null);
            var wreq = new WebClient();
            string accessTokenCBData = wreq.DownloadString(urlforaccesstoken);
            qscoll = System.Web.HttpUtility.ParseQueryString(accessTokenCBData);
            this.tokenSecret4 = qscoll["oauth_token_secret"];
            this.aToken = qscoll["oauth_token"];

            return true;
        }

        public override void Logout()
        {
            this.tokenSecret1 = string.Empty;
            this.tokenSecret4 = string.Empty;
            this.aToken = string.Empty;
            ValnoRa.DiLand.SocialNetworks.WebCookiesHelper.DeleteAllCookie(new Uri("http://www.myspace.com"));
            ValnoRa.DiLand.SocialNetworks.WebCookiesHelper.DeleteAllCookie(new Uri( urlRedirect));
        }
    }
}
