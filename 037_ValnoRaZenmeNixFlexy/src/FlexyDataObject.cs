/*
 * Carries one dragged or copied item: its control and parent, a Format name, a DataInfo payload, a
 * thumbnail, a preview control, and callbacks to copy from info or remove from source.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ValnoRa.ZenmeNix.Flexy
{
    public class FlexyDataObject
    {
        public FrameworkElement Control { get; set; }

        public Action<FlexyDataObjectInfo> CopyFrom { get; set; }

        public FlexyDataObjectInfo DataInfo { get; set; }

        public string Format { get; set; }

        public FrameworkElement Parent { get; set; }

        public Action RemoveFromSource { get; set; }

        public BitmapSource Thumbnail { get; set; }

        public FrameworkElement WorkingAreaItemPreviewControl { get; set; }
    }
}
