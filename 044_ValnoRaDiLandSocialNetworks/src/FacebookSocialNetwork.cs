using System;
using System.Collections.Generic;
using System.Web;
using ValnoRa.Base.Web;

namespace ValnoRa.DiLand.SocialNetworks
{
    /// <summary>
    /// The customer's Facebook albums through the Graph API, after an OAuth login in the kiosk's
    /// browser (the app's id and secret are placeholders, as for the other networks).
    /// </summary>
    public class FacebookSocialNetwork : SocialNetwork
    {
        const string appID = "YOUR_FACEBOOK_APP_ID";
        const string appSecret = "YOUR_FACEBOOK_APP_SECRET";
        const string urlOAuth = "https://www.facebook.com/dialog/oauth";
        const string urlRedirect = "https://server3.vendor.example/social/";
        readonly JsonRestApi api = new JsonRestApi(new Uri("https://graph.facebook.com"));

        public static Uri GetLoginUri()
        {
            return new Uri(String.Format("{0}?client_id={1}&redirect_uri={2}&scope=user_photos&response_type=code", urlOAuth, appID, urlRedirect));
        }

        public override ICollection<SocialNetworkAlbum> GetAlbums()
        {
            var albums = new List<SocialNetworkAlbum>();
            foreach (var item in api.Get("me/albums?fields=id,name").Dictionary["data"].Array)
            {
                var album = new SocialNetworkAlbum(item.Dictionary["name"].String);
                foreach (var photo in api.Get(item.Dictionary["id"].String + "/photos?fields=id,images").Dictionary["data"].Array)
                {
                    var images = photo.Dictionary["images"].Array;
                    var largest = images[0];
                    var socialNetworkPhoto = new UriBasedSocialNetworkPhoto(photo.Dictionary["id"].String, (int)largest.Dictionary["width"].Integer, (int)largest.Dictionary["height"].Integer);
                    foreach (var image in images)
                    {
                        socialNetworkPhoto.AddPhotoUri(new Uri(image.Dictionary["source"].String), (int)image.Dictionary["width"].Integer);
                    }
                    album.Photos.Add(socialNetworkPhoto);
                }
                albums.Add(album);
            }
            return albums;
        }

        public bool IsAccessDenied(Uri resultUri)
        {
            return resultUri.AbsoluteUri.StartsWith(urlRedirect) && !String.IsNullOrEmpty(HttpUtility.ParseQueryString(resultUri.Query)["error"]);
        }

        public bool Login(Uri loginResultUri)
        {
            var code = HttpUtility.ParseQueryString(loginResultUri.Query)["code"];
            if (code == null)
            {
                return false;
            }
            var response = api.Get(String.Format("oauth/access_token?client_id={0}&redirect_uri={1}&client_secret={2}&code={3}", appID, urlRedirect, appSecret, code));
            if (!response.Dictionary.ContainsKey("access_token"))
            {
                return false;
            }
            api.AccessToken = response.Dictionary["access_token"].String;
            return true;
        }

        public override void Logout()
        {
            api.AccessToken = String.Empty;
        }
    }
}
