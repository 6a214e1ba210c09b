using System;

namespace ValnoRa.DiLand.Library.Components
{
    /// <summary>
    /// A public file of the server, by its path relative to the public folder (e.g. "img\a.jpg").
    /// </summary>
    [Serializable]
    public class SharedFileInfo
    {
        public SharedFileInfo(string virtualPath)
        {
            VirtualPath = virtualPath;
        }

        public string VirtualPath { get; private set; }
    }
}
