/*
 * Reads Live photo albums through OAuth. GetLoginUri builds the authorize address, Login exchanges
 * the code from the redirect for a token kept on the api client, and GetAlbums lists the user's
 * albums. Each album is a LiveSocialNetworkAlbum holding this network and its id. Loading its
 * children calls back into LoadAlbumChildren, which fills photos and nested albums from the files
 * listing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ValnoRa.Base.Web;

namespace ValnoRa.DiLand.SocialNetworks
{
    public class LiveSocialNetwork : ValnoRa.DiLand.SocialNetworks.SocialNetwork
    {
        ValnoRa.Base.Web.JsonRestApi api = new ValnoRa.Base.Web.JsonRestApi(new Uri("https://apis.live.net/v5.0"));
        const string appID = "YOUR_LIVE_APP_ID";
        const string appSecret = "YOUR_LIVE_APP_SECRET";
        const string urlOAuth = "https://login.live.com/oauth20_authorize.srf";
        const string urlAToken = "https://login.live.com/oauth20_token.srf";
        const string urlREST = "https://apis.live.net/v5.0";
        const string urlRedirect = "http://www.vendor.example";

        public LiveSocialNetwork()
        { }

        public static Uri GetLoginUri()
        {
            var uri = String.Format("{0}?client_id={1}&redirect_uri={2}&scope=wl.contacts_photos&response_type=code",
                urlOAuth, appID, urlRedirect);
            return new Uri(uri);
        }

        public static Uri GetSuccessUri()
        {
            return new Uri(urlRedirect);
        }

        public override ICollection<SocialNetworkAlbum> GetAlbums()
        {
            List<SocialNetworkAlbum> retorno = new List<SocialNetworkAlbum>();
            var albumsJson = api.Get("/me/albums");

            // LoadChildren is called on every top-level album before the single-album check below
            // reads its Photos and ChildAlbums.
            for (int i = 0; i < albumsJson.Dictionary["data"].Array.Length; i++)
            {
                var albumJson = albumsJson.Dictionary["data"].Array[i];
                var albumName = albumJson.Dictionary["name"].String;
                var id = albumJson.Dictionary["id"].String;
                var album = new LiveSocialNetworkAlbum(this, albumName, id);
                album.LoadChildren();
                retorno.Add(album);
            }

            // A lone top-level album is unwrapped. If it holds photos it is returned alone;
            // otherwise its child albums are returned in its place, so a single root folder
            // holding only subfolders shows those subfolders directly.
            if (retorno.Count == 1)
            {
                var first = retorno.First();
                if (first.Photos.Count > 0)
                    return new SocialNetworkAlbum[] { first };
                else
                    return first.ChildAlbums.ToList();
            }
            return retorno;
        }

        /// <summary>
        /// Fills parent from the album's files listing. Photo items become photos, and album and
        /// folder items become child albums that are only created here. Other types are ignored.
        /// </summary>
        public void LoadAlbumChildren(SocialNetworkAlbum parent, string albumId)
        {
            var childrenJson = api.Get(String.Format("/{0}/files",albumId));

            for (int i = 0; i < childrenJson.Dictionary["data"].Array.Length; i++)
            {
                var childJson = childrenJson.Dictionary["data"].Array[i];
                string type = childJson.Dictionary["type"].String;
                string id = childJson.Dictionary["id"].String;
                string name = childJson.Dictionary["name"].String;
                if (type == "photo")
                {
                    int width = (int)childJson.Dictionary["width"].Integer;
                    int height = (int)childJson.Dictionary["height"].Integer;
                    var photo = new UriBasedSocialNetworkPhoto(name, width, height);

                    // Each image variant is added with its longer side as the rank, so an 800 by
                    // 600 variant is ranked 800.
                    for (int j = 0; j < childJson.Dictionary["images"].Array.Length; j++)
                    {
                        var imageJson = childJson.Dictionary["images"].Array[j];
                        var widthImage = imageJson.Dictionary["width"].Integer;
                        var heightImage = imageJson.Dictionary["height"].Integer;
                        int dimension = (int)Math.Max(widthImage, heightImage);
                        photo.AddPhotoUri(new Uri(imageJson.Dictionary["source"].String), dimension);
                    }

                    parent.Photos.Add(photo);
                }
                else if (type == "album" || type == "folder")
                {
                    // The child keeps this network and its own id, so its later loading goes back
                    // through this method.
                    var child = new LiveSocialNetworkAlbum(this, name, id);
                    parent.ChildAlbums.Add(child);
                }
            }
        }

        public bool Login(Uri loginResultUri)
        { 
            System.Collections.Specialized.NameValueCollection coll = System.Web.HttpUtility.ParseQueryString(loginResultUri.Query);
            if (coll["code"] == null)
                return false;

            string json = String.Empty;
            string code = coll["code"];
            // The code is exchanged with a GET request that carries the app secret and the same
            // redirect address as GetLoginUri.
            json = new WebClient().DownloadString(String.Format("{0}?client_id={1}&redirect_uri={2}&client_secret={3}&code={4}&grant_type=authorization_code",
                urlAToken, appID, urlRedirect, appSecret, code));
            JsonObject jsonResult = null;
            // A response that is not valid JSON is reported as a failed login instead of being
            // thrown.
            try
            {
                jsonResult = JsonObject.CreateFromString(json);
            }
            catch (Exception)
            {
                return false;
            }

            if (!jsonResult.Dictionary.ContainsKey("access_token"))
                return false;
            api.AccessToken = jsonResult.Dictionary["access_token"].String;
            return true;
        }

        public override void Logout()
        {
            // Only the token is cleared; cookies and the browser cache are not touched here.
            api.AccessToken = string.Empty;
        }
    }

    public class LiveSocialNetworkAlbum : ValnoRa.DiLand.SocialNetworks.SocialNetworkAlbum
    {
        private string albumId;
        private LiveSocialNetwork parent;

        public LiveSocialNetworkAlbum(LiveSocialNetwork parent, string name, string albumId) : base(name) { this.parent = parent; this.albumId = albumId; }

        /// <summary>
        /// Passes this album and its stored id to the owning network, which adds the photos and
        /// child albums it finds.
        /// </summary>
        protected override void DoLoadChildren()
        {
            this.parent.LoadAlbumChildren(this, this.albumId);
        }
    }
}
