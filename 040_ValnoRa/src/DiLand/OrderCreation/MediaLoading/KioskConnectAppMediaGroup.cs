using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// The photos a phone offers through the kiosk connect app: its listing (Photo elements with
    /// Id and Name) is downloaded into the order's folder, a photo item per element.
    /// </summary>
    public class KioskConnectAppMediaGroup : MediaGroup
    {
        private readonly Order order;
        private readonly KioskConnectAppServer server;

        public KioskConnectAppMediaGroup(Order order, KioskConnectAppServer server)
            : base(null)
        {
            this.order = order;
            this.server = server;
        }

        public override string Name
        {
            get { return "KioskConnectApp"; }
        }

        public override bool TryToPresentAllItems
        {
            get { return true; }
        }

        public override FrameworkElement CreateControl()
        {
            return new ShellFolderControl();
        }

        protected override IEnumerable<MediaItem> EnumItems()
        {
            var listing = this.order.Directory.GetChildFile("KioskConnectAppPhotos.xml");
            this.server.DownloadPhotos(listing);
            int position = 0;
            return XDocument.Load(listing.FullName).Descendants("Photo")
                .Select(x => (MediaItem)new KioskConnectAppPhotoItem(this.order, this, x, this.server) { SystemPosition = 1, Position = position++ })
                .ToList();
        }
    }
}
