// Stand-in for AForge.NET's DirectShow video capture (Windows only): no video input device is
// listed here, and a capture device opened by moniker offers no capabilities and no frames.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using AForge.Video;

namespace AForge.Video
{
    public interface IVideoSource
    {
        void Start();
        void SignalToStop();
        void WaitForStop();
    }
}

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public string Name { get; set; }
        public string MonikerString { get; set; }
    }

    public class FilterInfoCollection : ReadOnlyCollection<FilterInfo>
    {
        public FilterInfoCollection(Guid category) : base(new List<FilterInfo>()) { }
    }

    public class VideoCapabilities
    {
        public Size FrameSize { get; set; }
    }

    public class VideoCaptureDevice : IVideoSource
    {
        public VideoCaptureDevice(string deviceMoniker)
        {
            VideoCapabilities = new VideoCapabilities[0];
        }

        public VideoCapabilities[] VideoCapabilities { get; private set; }
        public VideoCapabilities VideoResolution { get; set; }

        public void Start() { }
        public void SignalToStop() { }
        public void WaitForStop() { }
    }
}

namespace AForge.Controls
{
    public class VideoSourcePlayer : System.Windows.Forms.Control
    {
        public bool AutoSizeControl { get; set; }
        public Color BorderColor { get; set; }
        public IVideoSource VideoSource { get; set; }

        public void Start()
        {
            if (VideoSource != null)
                VideoSource.Start();
        }

        // No frame has been received from a device.
        public Bitmap GetCurrentVideoFrame()
        {
            return null;
        }
    }
}
