using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using ValnoRa.Base.Libraries;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// The printable photos of a FlashAir (Wi-Fi) memory card, newest first.
    /// </summary>
    public class FlashAirMediaGroup : MediaGroup
    {
        private readonly string cardName;
        private readonly Order order;

        public FlashAirMediaGroup(Order order, string cardName)
            : base(null)
        {
            this.order = order;
            this.cardName = cardName;
        }

        public override string Name
        {
            get { return this.cardName; }
        }

        public override FrameworkElement CreateControl()
        {
            return new ShellFolderControl();
        }

        protected override IEnumerable<MediaItem> EnumItems()
        {
            var client = new FlashAirClient(this.cardName);
            int position = 0;
            return client.GetPrintableFiles(DateTime.MinValue)
                .OrderByDescending(x => x.Timestamp)
                .Select(x => (MediaItem)new FlashAirPhotoItem(this.order, this, x, Path.GetFileName(new Uri(x.Uri).LocalPath)) { SystemPosition = 1, Position = position++ })
                .ToList();
        }
    }
}
