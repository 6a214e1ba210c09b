// Stand-in for Trinet.Networking's ShareCollection (the outside library is not to be had): Mono has
// no Windows network shares, so GetShares finds none.
using System.Collections;

namespace Trinet.Networking
{
    public class ShareCollection : ReadOnlyCollectionBase
    {
        public static ShareCollection GetShares(string server)
        {
            return new ShareCollection();
        }
    }
}
