/*
 * Reads a user's Instagram images through OAuth. GetLoginUri gives the authorize page and the
 * browser is sent back to the redirect address, where IsAccessDenied spots a refusal. Login trades
 * the returned code for a token stored on the shared api client. GetAlbums then pages through the
 * user's media and gathers the images, including those inside carousels, into one unnamed album.
 * Logout clears the token and the browser's cache and cookies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Web;

namespace ValnoRa.DiLand.SocialNetworks
{
    public class InstagramSocialNetwork : ValnoRa.DiLand.SocialNetworks.SocialNetwork
    {
        /// <summary>
        /// Shared REST client; Login sets its AccessToken and every Get in GetAlbums relies on it.
        /// </summary>
        readonly ValnoRa.Base.Web.JsonRestApi api = new ValnoRa.Base.Web.JsonRestApi(new Uri("https://graph.instagram.com"));
        const string appID = "YOUR_INSTAGRAM_APP_ID";
        const string appSecret = "YOUR_INSTAGRAM_APP_SECRET";
        const string urlOAuth = "https://api.instagram.com/oauth/authorize";
        const string urlAToken = "https://api.instagram.com/oauth/access_token";
        const string urlREST = "https://graph.instagram.com";
        const string urlRedirect = "https://server3.vendor.example/social/";

        public InstagramSocialNetwork()
        { }

        public static Uri GetLoginUri()
        {
            var uri = String.Format("{0}?app_id={1}&redirect_uri={2}&scope=user_profile,user_media&response_type=code",
                urlOAuth, appID, urlRedirect);
            return new Uri(uri);
        }

        public static Uri GetSuccessUri()
        {
            return new Uri(urlRedirect);
        }

        public override ICollection<SocialNetworkAlbum> GetAlbums()
        {
            // The profile id from me is needed to address the media listing.
            var profileJson = api.Get("me");
            string profileId = profileJson.Dictionary["id"].String;            
            List<SocialNetworkAlbum> retorno = new List<SocialNetworkAlbum>();
            var album = new SocialNetworkAlbum(String.Empty);
            // Paging cursor: null for the first request, then the after cursor of the previous
            // page.
            string after = null;
            do
            {
                var parameters = new Dictionary<string, string>();
                parameters.Add("limit", "999");
                if (!String.IsNullOrEmpty(after))
                    parameters.Add("after", after);
                parameters.Add("fields", "media_type,thumbnail_url,media_url,timestamp");
                var mediaJson = api.Get(String.Format("{0}/media", profileId), parameters);
                for (int i = 0; i < mediaJson.Dictionary["data"].Array.Length; i++)
                {
                    var photoJson = mediaJson.Dictionary["data"].Array[i];
                    string mediaType = photoJson.Dictionary["media_type"].String;
                    // Only IMAGE items and the IMAGE children of carousels are kept, and other
                    // media types are skipped. The requested fields carry no sizes, so photos are
                    // created as 0 by 0 and their single URI is ranked 1000.
                    if (mediaType == "IMAGE")
                    {
                        string url = photoJson.Dictionary["media_url"].String;
                        var photo = new UriBasedSocialNetworkPhoto(String.Empty, 0, 0);
                        photo.AddPhotoUri(new Uri(url), 1000);
                        album.Photos.Add(photo);
                    }
                    else if (mediaType == "CAROUSEL_ALBUM")
                    {
                        string carouselId = photoJson.Dictionary["id"].String;
                        // Reuses the page's parameter dictionary for the children request. It is
                        // rebuilt at the top of each page and mediaJson has already been fetched,
                        // so clearing it here leaves the paging unchanged.
                        parameters.Clear();
                        parameters.Add("fields", "media_type,thumbnail_url,media_url,timestamp");
                        var childrenJson = api.Get(String.Format("{0}/children", carouselId), parameters);
                        for (int j = 0; j < childrenJson.Dictionary["data"].Array.Length; j++)
                        {
                            var childJson = childrenJson.Dictionary["data"].Array[j];
                            string childType = childJson.Dictionary["media_type"].String;
                            if (childType == "IMAGE")
                            {
                                string childUrl = childJson.Dictionary["media_url"].String;
                                var childPhoto = new UriBasedSocialNetworkPhoto(String.Empty, 0, 0);
                                childPhoto.AddPhotoUri(new Uri(childUrl), 1000);
                                album.Photos.Add(childPhoto);
                            }
                        }
                    }
                }
                // Reset first so the loop stops unless this page's paging block has a next link;
                // the cursor is then read from paging.cursors.after.
                after = null;
                if (mediaJson.Dictionary.ContainsKey("paging"))
                {
                    if(mediaJson.Dictionary["paging"].Dictionary != null && mediaJson.Dictionary["paging"].Dictionary.ContainsKey("next")) {
                        after = mediaJson.Dictionary["paging"].Dictionary["cursors"].Dictionary["after"].String;
                    }
                }
            }
            while (!String.IsNullOrEmpty(after));

            // Names count from the last photo added: for images A, B and C added in that order, C
            // becomes 1, B becomes 2 and A becomes 3.
            int index1 = 1;
            foreach (var photo in album.Photos.Reverse())
                photo.Name = (index1++).ToString();
            retorno.Add(album);
            return retorno;
        }

        public bool IsAccessDenied(Uri resultUri)
        {
            // A refusal shows up either as the manage-access page or as the redirect address
            // carrying a non-empty error query value.
            if (resultUri.AbsoluteUri.Contains("www.instagram.com/accounts/manage_access"))
                return true;
            if (resultUri.AbsoluteUri.Contains(urlRedirect))
            {
                System.Collections.Specialized.NameValueCollection coll = System.Web.HttpUtility.ParseQueryString(resultUri.Query);
                if (coll["error"] != null && !String.IsNullOrEmpty(coll["error"]))
                {
                    return true;
                }
            }
            return false;
        }

        public bool Login(Uri loginResultUri)
        {
            // Without a code parameter in the redirect query there is nothing to exchange.
            System.Collections.Specialized.NameValueCollection coll = System.Web.HttpUtility.ParseQueryString(loginResultUri.Query);
            if (coll["code"] == null)
                return false;

            string code = coll["code"];
            JsonObject jsonResult = null;

            Dictionary<string, string> dataLogin = new Dictionary<string, string>();
            dataLogin.Add("app_id", appID);
            dataLogin.Add("app_secret", appSecret);
            dataLogin.Add("redirect_uri", urlRedirect);
            dataLogin.Add("code", code);
            dataLogin.Add("grant_type", "authorization_code");
            // The code is posted as a form with the app credentials and the same redirect address
            // used in GetLoginUri, which the OAuth exchange requires to match.
            jsonResult = new ValnoRa.Base.Web.JsonRestApi(new Uri(urlAToken)).Post("", dataLogin);

            // A response without access_token leaves the token already on api untouched and
            // reports failure.
            if (!jsonResult.Dictionary.ContainsKey("access_token"))
                return false;
            api.AccessToken = jsonResult.Dictionary["access_token"].String;
            return true;
        }

        public override void Logout()
        {
            api.AccessToken = string.Empty;
            // Cookies are removed for both the www host and the bare host so the next login page
            // does not pick up the old session.
            ValnoRa.Base.Utils.WebBrowserUtils.ClearCache();
            ValnoRa.DiLand.SocialNetworks.WebCookiesHelper.DeleteAllCookie(new Uri("https://www.instagram.com"));
            ValnoRa.DiLand.SocialNetworks.WebCookiesHelper.DeleteAllCookie(new Uri("https://instagram.com"));
        }
    }
}
