using System;
using System.Collections.Generic;

namespace ValnoRa.DiLand.SocialNetworks
{
    /// <summary>
    /// Stand-in for the Flickr sign-in (OAuth 1.0a with the maker's API key, not available here):
    /// the login page opens, the login is refused and there are no albums.
    /// </summary>
    public class FlickrSocialNetwork : SocialNetwork
    {
        public override ICollection<SocialNetworkAlbum> GetAlbums()
        {
            return new List<SocialNetworkAlbum>();
        }

        public Uri GetLoginUri()
        {
            return new Uri("https://www.flickr.com/signin");
        }

        public bool Login()
        {
            return false;
        }

        public override void Logout()
        {
        }
    }
}
