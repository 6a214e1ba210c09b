/*
 * Builds a Flexy page layout from one ID photo card graphic by turning each frame of the graphic's
 * info into a page item placed within the layout's own size. Month frames become fixed XAML
 * placeholders that carry their frame properties as JSON. User text frames become editable text
 * items. Every other frame becomes an image: either a user photo slot or a fixed replicated image.
 * GetItems rebuilds the whole list from the graphic on each call, so GetBackground and
 * GetContentInternal each work on a fresh list. The constructor counts the user image slots by
 * orientation once, using the content without the background.
 */
namespace ValnoRa.DiLand.Library.Domain {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using ValnoRa.ZenmeNix.Flexy;
    using Newtonsoft.Json;
    using ValnoRa.Base;
    using ValnoRa.Base.Utils;

    internal class IDPhotoCardGraphicFlexyPageLayout : FlexyPageLayout {
        private readonly IDPhotoCardGraphic graphic;

        private readonly int horizontalImages;

        private readonly double originalHeight;

        private readonly double originalWidth;

        private readonly int verticalImages;

        /// <summary>
        /// The fields must be set before GetContentInternal runs, because it reads the graphic and
        /// the original size. An image wider than tall counts as horizontal, and a square or taller
        /// one as vertical. For example, 300×200 is horizontal and 200×200 is vertical. Only items
        /// flagged IsUserImage are counted.
        /// </summary>
        public IDPhotoCardGraphicFlexyPageLayout(IDPhotoCardGraphic graphic, double width, double height) {
            this.originalWidth     = width;
            this.originalHeight    = height;
            this.graphic           = graphic;

            IList<FlexyPageItem> items = this.GetContentInternal();
            foreach (FlexyImage item in items.OfType<FlexyImage>().Where(x => x.IsUserImage)) {
                if (item.Width > item.Height) {
                    this.horizontalImages++;
                    continue;
                }

                this.verticalImages++;
            }
        }

        /// <summary>
        /// Graphic-based layouts report no layout group.
        /// </summary>
        public override string FlexyLayoutGroup {
            get {
                return null;
            }
        }

        public override int HorizontalImages {
            get {
                return this.horizontalImages;
            }
        }

        /// <summary>
        /// Uses the graphic's Flexy global id as text, so two layouts built from the same graphic
        /// share a LayoutId.
        /// </summary>
        public override string LayoutId {
            get {
                return this.graphic.FlexyGlobalUniqueId.ToString();
            }
        }

        public override int Page {
            get {
                return this.graphic.Page;
            }
        }

        public override int VerticalImages {
            get {
                return this.verticalImages;
            }
        }

        /// <summary>
        /// Picks the first item whose frame name equals "Background" ignoring case, or null when no
        /// item matches.
        /// </summary>
        public override FlexyPageItem GetBackground() {
            IEnumerable<FlexyPageItem> items = this.GetItems();
            return items.FirstOrDefault(x => x.IDPhotoCardGraphicFrameName.OrDefault("").Equals("Background", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Keeps every item except those named Background, matched case-insensitively by
        /// lowercasing both sides. The order GetItems produced is kept, so text items remain last.
        /// </summary>
        protected override IList<FlexyPageItem> GetContentInternal() {
            IEnumerable<FlexyPageItem> items = this.GetItems();

            IEnumerable<string> namesToIgnore = new[] { "Background" }.Select(x => x.ToLowerInvariant());
            return items.Where(x => !namesToIgnore.Contains(x.IDPhotoCardGraphicFrameName.OrDefault("").ToLowerInvariant())).ToList();
        }

        /// <summary>
        /// This is the same size the frames are mapped into in GetItems.
        /// </summary>
        protected override Size GetOriginalSize() {
            return new Size(this.originalWidth, this.originalHeight);
        }

        /// <summary>
        /// Maps each frame's rectangle from the graphic's own width and height into the layout size
        /// through SizeUtils, then truncates the coordinates to int. Positions rise in frame order,
        /// but text items are held back and appended last with new positions. For example, frames
        /// image, text, image are first given 0, 1 and 2, and the text is then renumbered to 3.
        /// </summary>
        private IEnumerable<FlexyPageItem> GetItems() {
            double width = this.originalWidth;
            double height = this.originalHeight;
            List<FlexyPageItem> result = new List<FlexyPageItem>();

            IDPhotoCardGraphicInfo graphicInfo = this.graphic.GetIDPhotoCardGraphicInfo();
            int position = 0;

            List<FlexyPageItem> textItems = new List<FlexyPageItem>();
            var framesToIterate = graphicInfo.Frames.ToList();
            foreach (IDPhotoCardGraphicInfoFrame frame in framesToIterate) {
                Size outerSize = SizeUtils.GetOuterSize(new Size(this.graphic.Width, this.graphic.Height), new Size(width, height));
                Rect rect = SizeUtils.GetReducedRect(new Size(this.graphic.Width, this.graphic.Height), new Rect(frame.X, frame.Y, frame.Width, frame.Height), new Size(outerSize.Width, outerSize.Height));

                IDPhotoCardGraphicInfoFrameProperties properties = frame.GetProperties();
                // Month frames are neither hit-testable, movable nor deletable: an empty Grid
                // saved as XAML, tagged FlexyMonth, with the frame's properties serialized to
                // JSON.
                if (frame.IsMonth) {
                    FlexyXaml month = new FlexyXaml {
                        IDPhotoCardGraphicFrameName = frame.Name,
                        X                           = (int)(rect.X),
                        Y                           = (int)(rect.Y),
                        Width                       = (int)(rect.Width),
                        Height                      = (int)(rect.Height),
                        Angle                       = (int)(frame.Angle),
                        IsHitTestVisible            = false,
                        Position                    = position++,
                        CanMoveAndResize            = false,
                        CanDelete                   = false,
                        Xaml                        = XamlWriter.Save(new Grid()),
                        Tag                         = "FlexyMonth",
                        Json                        = JsonConvert.SerializeObject(properties)
                    };

                    result.Add(month);
                } else if (frame.IsUserText) {
                    // User text can be moved, resized and deleted. Its angle comes from the
                    // properties when set, and otherwise from the frame.
                    FlexyText text = new FlexyText {
                        IDPhotoCardGraphicFrameName = frame.Name,
                        Value                       = properties.Text,
                        X                           = (int)(rect.X),
                        Y                           = (int)(rect.Y),
                        Width                       = (int)(rect.Width),
                        Height                      = (int)(rect.Height),
                        Angle                       = (int)(properties.Angle ?? frame.Angle),
                        IsHitTestVisible            = true,
                        Position                    = position++,
                        CanMoveAndResize            = true,
                        CanDelete                   = true,
                        TextAlignment               = TextAlignment.Center
                    };

                    if (properties.Color.HasContent()) {
                        text.Foreground = new SolidColorBrush(properties.Color.ConvertStringToColor());
                    }

                    if (properties.Angle.HasValue) {
                        text.Angle = (int)(properties.Angle.Value);
                    }

                    if (properties.Font.HasContent()) {
                        text.FontFamily          = FontHelper.GetFontFamily(properties.Font);
                        text.UseCustomFontFamily = true;
                    }

                    // A weight string the converter can't parse is ignored, and the text keeps its
                    // default weight.
                    if (properties.FontWeight.HasContent()) {
                        try {
                            text.FontWeight = (FontWeight)new FontWeightConverter().ConvertFromInvariantString(properties.FontWeight);
                        } catch {
                            // Silent exception
                        }
                    }

                    textItems.Add(text);
                } else {
                    // User photo slots are widened by 3 on every side. For example, a rect at
                    // 100,100 sized 200×300 becomes 97,97 sized 206×306. Other frames keep the
                    // exact rectangle.
                    int replica = frame.IsUserPhoto ? 3 : 0;
                    FlexyImage item = new FlexyImage {
                        IDPhotoCardGraphicFrameName = frame.Name,
                        X                           = (int)(rect.X - replica),
                        Y                           = (int)(rect.Y - replica),
                        Width                       = (int)(rect.Width + replica * 2),
                        Height                      = (int)(rect.Height + replica * 2),
                        Angle                       = (int)(frame.Angle),
                        Position                    = position++
                    };

                    if (frame.IsUserPhoto) {
                        // A masked user photo gets a decorator id made of ReplicationId and the
                        // frame Id joined by an underscore, so 12 and 5 give "12_5".
                        if (properties.ApplyMask) {
                            item.DecoratorRefId = String.Format("{0}_{1}", this.graphic.ReplicationId, frame.Id);
                        }
                    } else {
                        // Non-photo frames show a replicated image under the same id form and
                        // ignore hit testing. Names containing Overlay or Mask, compared
                        // case-sensitively, are marked as foreground.
                        item.ImageSource      = FlexyImageSource.Replication;
                        item.ImageRefId       = String.Format("{0}_{1}", this.graphic.ReplicationId, frame.Id);
                        item.IsHitTestVisible = false;
                        item.IsForeground     = frame.Name.Contains("Overlay") || frame.Name.Contains("Mask");
                    }

                    // No image item, whether photo slot or not, can be moved, resized or deleted.
                    item.CanMoveAndResize = false;
                    item.CanDelete        = false;

                    result.Add(item);
                }
            }

            foreach (FlexyPageItem textItem in textItems) {
               textItem.Position = position++;
               result.Add(textItem);
            }
            
            return result;
        }
    }
}
