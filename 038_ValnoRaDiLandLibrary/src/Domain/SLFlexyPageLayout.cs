/*
 * Builds editable page content from a layout described by an XML element, scaling its frames from
 * the layout's own Width and Height to the size the caller requests. The constructor stores its
 * inputs, then calls GetContentInternal once to count file-sourced images as horizontal or
 * vertical. GetContentInternal turns each Image element into a FlexyImage in document order and
 * adds one full-page overlay image above them. It then scales every item and locks all images
 * against moving, resizing and deletion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ValnoRa.Base.IO;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// Each GetContentInternal call parses the XML afresh and returns new item objects; nothing is
    /// cached between calls.
    /// </summary>
    internal class SLFlexyPageLayout : FlexyPageLayout
    {
        private readonly int horizontalImages;
        private readonly XElement layout;
        private readonly double requestedHeight;
        private readonly double requestedWidth;

        private readonly string slThemePath;
        private readonly int verticalImages;

        /// <summary>
        /// The field assignments must come before GetContentInternal, which reads layout,
        /// slThemePath and the requested size. The counts are taken from the scaled items, so they
        /// reflect the requested size rather than the raw XML values.
        /// </summary>
        public SLFlexyPageLayout(string slThemePath, XElement layout, double width, double height)
        {
            this.slThemePath = slThemePath;
            requestedWidth = width;
            requestedHeight = height;
            this.layout = layout;

            var content = GetContentInternal();
            foreach (var image in content.OfType<FlexyImage>())
            {
                // Only file-sourced images are counted, which leaves out the overlay because it is
                // built with FlexyImageSource.Overlay.
                if (image.ImageSource == FlexyImageSource.File)
                {
                    // Only a strictly wider frame counts as horizontal; a square frame such as
                    // 300x300 is counted as vertical.
                    if (image.Width > image.Height)
                    {
                        horizontalImages++;
                    }
                    else
                    {
                        verticalImages++;
                    }
                }
            }
        }

        public override string FlexyLayoutGroup
        {
            // Returns null, so this layout reports no group.
            get { return null; }
        }

        public override int HorizontalImages
        {
            get { return horizontalImages; }
        }

        public override string LayoutId
        {
            // Throws NullReferenceException if the layout element has no Name attribute.
            get { return layout.Attribute("Name").Value; }
        }

        public override int VerticalImages
        {
            get { return verticalImages; }
        }

        protected override IList<FlexyPageItem> GetContentInternal()
        {
            // The explicit XAttribute-to-double casts throw when the attribute is missing, so
            // Width and Height are required. They define the coordinate space every frame is
            // written in.
            var originalLayoutWidth = (double) layout.Attribute("Width");
            var originalLayoutHeight = (double) layout.Attribute("Height");

            var items = new List<FlexyPageItem>();

            var originalImageFrames = layout.Descendants("Image").ToList();
            var originalTextFrames = layout.Descendants("Text").ToList();

            var hasText = false;
            // zIndex rises across the image frames and then the overlay. Frames stack in document
            // order, and the overlay, added last, sits above them all.
            var zIndex = 0;
            foreach (var frame in originalImageFrames)
            {
                var image = new FlexyImage(null, null);
                image.ZIndex = zIndex++;
                // Casting through double and then int truncates toward zero, so X="12.7" becomes
                // 12 before any scaling.
                image.X = (int)((double) frame.Attribute("X"));
                image.Y = (int)((double) frame.Attribute("Y"));
                image.Width = (int)((double) frame.Attribute("Width"));
                image.Height = (int)((double) frame.Attribute("Height"));
                image.Angle = (int)((double) frame.Attribute("Angle"));
                items.Add(image);
            }
            {
                var overlayImageName = (string) layout.Attribute("Overlay");
                {
                    // Produces a path relative to the themes directory. The theme path is joined
                    // with the overlay name, every occurrence of the themes directory's full path
                    // is removed, and leading backslashes are stripped. For example, a joined path
                    // Themes\Blue\frame.png with themes directory Themes becomes Blue\frame.png.
                    var probablyOverlayImagePath = PathUtils.CombinePaths(slThemePath, overlayImageName
                        ).Replace(DiLandRepository.Current.SLThemesDirectory.FullName, string.Empty);
                    while (probablyOverlayImagePath.First() == '\\')
                    {
                        probablyOverlayImagePath = probablyOverlayImagePath.Substring(1);
                    }

                    {
                        {
                            // The overlay spans the whole original layout, so after scaling it
                            // covers exactly the requested width and height. It is marked as
                            // foreground and not hit-test visible.
                            var overlayImage = new FlexyImage(null, null)
                                                   {
                                                       StretchMode = ValnoRa.ZenmeNix.Flexy.FlexyImageStretchMode.Fill,
                                                       ZIndex = zIndex++,
                                                       X = 0,
                                                       Y = 0,
                                                       Width = (int)(originalLayoutWidth),
                                                       Height = (int)(originalLayoutHeight),
                                                       ImageRefId = probablyOverlayImagePath,
                                                       ImageSource = FlexyImageSource.Overlay,
                                                       IsForeground = true,
                                                       IsHitTestVisible = false
                                                   };
                            items.Add(overlayImage);
                        }
                        if (hasText)
                        {
                            foreach (var frame in originalTextFrames)
                            {
                                var r = (int) frame.Attribute("R");
                                var g = (int) frame.Attribute("G");
                                var b = (int) frame.Attribute("B");

                                var color = System.Windows.Media.Color.FromArgb(255, (byte) r, (byte) g, (byte) b);

                                var text = new FlexyText(null, null);
                                text.ZIndex = zIndex++;
                                text.X = (int)((double) frame.Attribute("X"));
                                text.Y = (int)((double) frame.Attribute("Y"));
                                text.Width = (int)((double) frame.Attribute("Width"));
                                text.Height = (int)((double) frame.Attribute("Height"));
                                text.Angle = (int)((double) frame.Attribute("Angle"));
                                text.Foreground = new System.Windows.Media.SolidColorBrush(color);
                                items.Add(text);
                            }
                        }
                        var margin = 0;

                        // Each axis is scaled independently. With an original 1000x1500 layout and
                        // a requested 500x750, a frame at X=200, Width=400 becomes X=100,
                        // Width=200. Results are truncated to int again here.
                        foreach (var item in items)
                        {
                            var rect = new System.Windows.Rect
                                           {
                                               X = item.X * requestedWidth/originalLayoutWidth,
                                               Y = item.Y*requestedHeight/originalLayoutHeight,
                                               Width = item.Width*requestedWidth/originalLayoutWidth,
                                               Height = item.Height*requestedHeight/originalLayoutHeight,
                                           };

                            item.X = (int)(rect.X - margin);
                            item.Y = (int)(rect.Y - margin);
                            item.Width = (int)(rect.Width + margin*2);
                            item.Height = (int)(rect.Height + margin*2);
                        }

                        // Every FlexyImage, including the overlay, is locked against moving,
                        // resizing and deletion.
                        foreach (var item in items.OfType<FlexyImage>())
                        {
                            item.CanMoveAndResize = false;
                            item.CanDelete = false;
                        }
                        return items;
                    }
                }
            }
        }
        protected override System.Windows.Size GetOriginalSize()
        {
            // Reports Size.Empty. The sizes this class works with come from the constructor's
            // width and height and from the layout's attributes.
            return System.Windows.Size.Empty;
        }
    }
}
