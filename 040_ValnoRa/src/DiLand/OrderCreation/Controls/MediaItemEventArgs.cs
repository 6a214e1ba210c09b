namespace ValnoRa.DiLand.OrderCreation.Controls
{
    using System;
    using ValnoRa.DiLand.OrderCreation.MediaLoading;

    /// <summary>
    /// The media item an event of a MediaItemsControl is about.
    /// </summary>
    public class MediaItemEventArgs : EventArgs
    {
        public MediaItemEventArgs(MediaItem mediaItem)
        {
            this.MediaItem = mediaItem;
        }

        public MediaItem MediaItem { get; private set; }
    }
}
