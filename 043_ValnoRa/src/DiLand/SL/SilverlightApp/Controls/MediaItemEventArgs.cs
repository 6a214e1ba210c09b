/*
 * Event data carrying the single MediaItem an event refers to, set once at construction.
 */
using System;

namespace ValnoRa.DiLand.SL.SilverlightApp.Controls
{
    public class MediaItemEventArgs : EventArgs
    {
        public MediaItemEventArgs(MediaItem mediaItem)
        {
            MediaItem = mediaItem;
        }
        public MediaItem MediaItem { get; private set; }
    }
}
