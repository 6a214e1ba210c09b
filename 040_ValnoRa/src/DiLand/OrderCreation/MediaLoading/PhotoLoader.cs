using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// The order's loader of photos, with two threads for thumbnails.
    /// </summary>
    public class PhotoLoader : MediaLoader
    {
        public PhotoLoader(bool autoRedEyes)
            : base(2)
        {
            this.AutoRedEyes = autoRedEyes;
        }

        /// <summary>
        /// True corrects red eyes of the photos when they are loaded.
        /// </summary>
        public bool AutoRedEyes { get; private set; }

        /// <summary>
        /// True leaves the photos not chosen for the order unloaded.
        /// </summary>
        public bool OnlySelectedPhotos { get; set; }

        /// <summary>
        /// With AutoRedEyes, a photo not yet corrected gets the kiosk's automatic corrections shown
        /// in the preview (red eyes, auto correction, face correction, default curves) before its
        /// thumbnail is made.
        /// </summary>
        protected override void AddLoadActions(Action<Action<MediaItem>> add)
        {
            if (this.AutoRedEyes)
            {
                add(item =>
                    {
                        var photo = item as PhotoItem;
                        if (photo != null && photo.Commands.Count == 0)
                        {
                            photo.Commands.AddRange(DiLandApp.Core.GetDefaultFixedImageCommands().Concat(DiLandApp.Core.GetDefaultImageCommands()));
                        }
                    });
            }

            base.AddLoadActions(load => add(item =>
                {
                    var photo = item as PhotoItem;
                    if (!this.OnlySelectedPhotos || photo == null || photo.Selected)
                    {
                        load(item);
                    }
                }));
        }

        /// <summary>
        /// How many different photos (by file) are chosen: an index print shows each once.
        /// </summary>
        public int GetNoOfDistinctPhotosForIndexPrint()
        {
            return this.GetSelectedItems().Select(x => x.ComparisionId + "|" + x.GroupComparisionId).Distinct().Count();
        }

        /// <summary>
        /// The photos chosen for the order, in the order they were read.
        /// </summary>
        public List<PhotoItem> GetSelectedItems()
        {
            return this.Items.OfType<PhotoItem>().Where(x => x.Selected).ToList();
        }
    }
}
