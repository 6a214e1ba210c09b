using System.Collections.Generic;

namespace ValnoRa.DiLand.SocialNetworks
{
    /// <summary>
    /// Stand-in for the Picasa Web Albums sign-in by user name and password (a service closed by
    /// its provider): the login is refused and there are no albums.
    /// </summary>
    public class PicasaSocialNetwork : SocialNetwork
    {
        public override ICollection<SocialNetworkAlbum> GetAlbums()
        {
            return new List<SocialNetworkAlbum>();
        }

        public bool Login(string userName, string password)
        {
            return false;
        }

        public override void Logout()
        {
        }
    }
}
