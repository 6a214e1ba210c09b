// Stand-in for Trinet.Networking's Share (the outside library is not to be had): one network share,
// with the members the callers read; under Mono none is ever found.
using System.IO;

namespace Trinet.Networking
{
    public class Share
    {
        public bool IsFileSystem { get; private set; }

        public DirectoryInfo Root { get; private set; }
    }
}
