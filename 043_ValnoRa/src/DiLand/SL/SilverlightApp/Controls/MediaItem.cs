/*
 * Data holder for one listed entry: an image reference with its source, or a templated object.
 */
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.SL.SilverlightApp.Controls
{
    public class MediaItem
    {
        public string FlexyImageRefId { get; set; }
        public FlexyImageSource FlexyImageSource { get; set; }
        public object TemplatedObject { get; set; }
    }
}
