using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.OrderCreation.Controls;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// A named group over a given list of items, with an optional icon file as its thumbnail.
    /// </summary>
    public class ListMediaGroup : MediaGroup
    {
        private readonly string iconPath;
        private readonly IList<MediaItem> list;
        private readonly string name;

        public ListMediaGroup(MediaGroup parent, string name, IList<MediaItem> items, string iconPath = null)
            : base(parent)
        {
            this.name = name;
            this.list = items;
            this.iconPath = iconPath;
        }

        /// <summary>
        /// False hides the group's description under its name.
        /// </summary>
        public bool ShowDescription { get; set; } = true;

        public override string Name
        {
            get { return this.name; }
        }

        public override FrameworkElement CreateControl()
        {
            return new ShellFolderControl();
        }

        public override void GenerateThumbnailInternal()
        {
            if (this.iconPath != null)
            {
                this.Thumbnail = ImagingUtils.GetBitmapImageOrNull(this.iconPath, true);
            }
        }

        protected override IEnumerable<MediaItem> EnumItems()
        {
            return this.list;
        }
    }
}
