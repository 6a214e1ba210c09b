using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace ValnoRa.DiLand.SocialNetworks
{
    /// <summary>
    /// A photo offered in several sizes, each at its own address; the widest is the original.
    /// </summary>
    public class UriBasedSocialNetworkPhoto : SocialNetworkPhoto
    {
        readonly SortedDictionary<int, Uri> images = new SortedDictionary<int, Uri>();

        public UriBasedSocialNetworkPhoto(string name, int width, int height)
            : base(name, width, height)
        {
        }

        public void AddPhotoUri(Uri uri, int minWidth)
        {
            if (!images.ContainsKey(minWidth))
                images.Add(minWidth, uri);
        }

        public override void DownloadOriginalFile(string path)
        {
            if (File.Exists(path))
                return;
            using (var client = new WebClient())
                client.DownloadFile(GetOriginalUri(), path);
        }

        public override string GetIdByWidth(int minWidth)
        {
            return GetUriByWidth(minWidth).AbsoluteUri;
        }

        public override string GetOriginalFileId()
        {
            return GetOriginalUri().AbsoluteUri;
        }

        public override Uri GetOriginalUri()
        {
            return images.Last().Value;
        }

        public override Uri GetThumbnailUri()
        {
            return images.First().Value;
        }

        public override Uri GetUriByWidth(int minWidth)
        {
            // The smallest size at least that wide, else the original.
            return images.Where(x => x.Key >= minWidth).Select(x => x.Value).FirstOrDefault() ?? GetOriginalUri();
        }
    }
}
