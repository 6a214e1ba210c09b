/*
 * An album tied to one network: it keeps the network and album id, and hands child loading back to
 * that network.
 */
namespace ValnoRa.DiLand.SocialNetworks
{
    public class GooglePhotosSocialNetworkAlbum : SocialNetworkAlbum
    {
        private string id;
        private GooglePhotosSocialNetwork socialNetwork;

        public GooglePhotosSocialNetworkAlbum(
            GooglePhotosSocialNetwork socialNetwork,
            string name, string id)
            : base(name, null, null)
        {
            this.socialNetwork = socialNetwork;
            this.id = id;
        }

        protected override void DoLoadChildren()
        {
            // Passes both this album and its stored id, so the network receives the id set at
            // construction.
            this.socialNetwork.LoadAlbumChildren(this, this.id);
        }
    }
}
