namespace ValnoRa.ZenmeNix.Flexy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Xml.Linq;

    using ValnoRa.Base;
    using ValnoRa.Base.Imaging;
    using ValnoRa.Base.SL.Compatibility;
    using ValnoRa.Base.Utils;
    using ValnoRa.ZenmeNix.Flexy.Controls;

    /// <summary>
    /// Images with picture rotation, image decorator, cartoon frame, series, clipart
    /// </summary>
    public class FlexyImage : FlexyPageItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FlexyImage"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="node">The node.</param>
        public FlexyImage(FlexyPage parent, XElement node = null)
            : base(parent)
        {
            // Scale starts at 1 and both offsets at int.MinValue, the same defaults LoadAttributes
            // uses for missing attributes, so a new item and a loaded item without these
            // attributes end up alike.
            this.Scale = 1d;
            this.XOffsetInPerc = int.MinValue;
            this.YOffsetInPerc = int.MinValue;

            this.BorderBrush = Brushes.Transparent;
            this.BorderThickness = new Thickness(0);

            // When a node is given, loading replaces Commands from the node, so the empty list
            // below is only created for items built from scratch.
            if (node != null)
            {
                this.LoadFromNode(node);
                return;
            }

            // Commands must not stay null, because GetFlexyImageRef calls ToList on it and
            // AddAttributes serializes it.
            this.Commands = new List<ImageCommand>();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the color of the border.
        /// </summary>
        /// <value>The color of the border.</value>
        public Brush BorderBrush { get; set; }

        /// <summary>
        /// Gets or sets the thickness of the border.
        /// </summary>
        /// <value>The thickness of the border.</value>
        public Thickness BorderThickness { get; set; }

        /// <summary>
        /// Gets or sets the commands.
        /// </summary>
        /// <value>The commands.</value>
        public ICollection<ImageCommand> Commands { get; set; }

        /// <summary>
        /// Gets or sets the decorator id (eg. frame).
        /// </summary>
        /// <value>The decorator id.</value>
        public string DecoratorRefId { get; set; }

        /// <summary>
        /// Gets or sets the designer original height related to the full layout size when the designer has been created. 
        /// This number will be used to estimate the rendering size
        /// </summary>
        /// <value>The height of the rendering.</value>
        /// <remarks>Template could have other size than an actual printed document, 
        /// this could happen when templates were created in a different Document Wizard. 
        /// If the template isn't fitting we could render the full layout in the correct size and render a part from it. 
        /// This would work in IDensity and in Document Wizard.</remarks>
        public double FullLayoutRelativeHeight { get; set; }
        
        /// <summary>
        /// Gets or sets relative width within the full layout.
        /// </summary>
        public double FullLayoutRelativeWidth { get; set; }

        /// <summary>
        /// Gets or sets the image reference id.
        /// </summary>
        /// <value>The image reference id.</value>
        public string ImageRefId { get; set; }

        /// <summary>
        /// Gets the id.
        /// </summary>
        public string Id
        {
            // Returns the last folder name of the directory part of ImageRefId, splitting only on
            // backslashes.
            get
            {
                // With a null ImageRefId the directory is null and the Split call below throws.
                var path = System.IO.Path.GetDirectoryName(this.ImageRefId);
                var folders = path.Split("\\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                // When the path yields no folder names, for example a bare file name, the
                // directory string itself is returned, which may be empty.
                return folders.Length != 0 ? folders[folders.Length - 1] : path;
            }
        }

        /// <summary>
        /// Gets or sets the image source.
        /// </summary>
        /// <value>The image source.</value>
        public FlexyImageSource ImageSource { get; set; }

        /// <summary>
        /// Gets or sets the rotation, only use the following angles: 0, 90, 180, 270.
        /// </summary>
        /// <value>The rotation.</value>
        public int Rotation { get; set; }

        /// <summary>
        /// Gets or sets the scale factor between 0..1
        /// </summary>
        public double Scale { get; set; }

        /// <summary>
        /// Gets or sets the x offset in percentage.
        /// </summary>
        /// <value>The x offset in perc.</value>
        public int XOffsetInPerc { get; set; }

        /// <summary>
        /// Gets or sets the y offset in perc.
        /// </summary>
        /// <value>The y offset in perc.</value>
        public int YOffsetInPerc { get; set; }
        #endregion

        #region Override FlexyPageItem

        /// <summary>
        /// Image items always ask for their own render canvas.
        /// </summary>
        internal override bool HasToCreateNewRenderCanvas
        {
            get { return true; }
        }

        #endregion

        /// <summary>
        /// Applies the uniform formatting on the image.
        /// </summary>
        public void ApplyUniform()
        {
            // An empty size means the provider gives no fixed aspect ratio, which the base
            // provider always does, so the item keeps its current rectangle.
            var imageSize = Parent.Composition.ImageProvider.GetImageSize(this.ImageRefId, this.ImageSource);
            if (imageSize.IsEmpty)
            {
                // No source, We can't fit the image
                return;
            }

            // Get Renderzone
            var layoutRect = new Rect(this.X, this.Y, this.Width, this.Height);
            // Fits the image's aspect ratio inside the item's rectangle.
            var layoutInnerRect = SizeUtils.GetInnerRect(layoutRect, imageSize);

            // These record how large the original rectangle is compared with the fitted one. For
            // example, a 400x200 box holding a square image fits to 200x200, giving a relative
            // width of 2 and a relative height of 1.
            this.FullLayoutRelativeWidth = this.Width / layoutInnerRect.Width;
            this.FullLayoutRelativeHeight = this.Height / layoutInnerRect.Height;

            // The fitted rectangle is truncated to whole units, so it can end up to one unit
            // smaller than the computed fit.
            this.X = (int)layoutInnerRect.X;
            this.Y = (int)layoutInnerRect.Y;
            this.Width = (int)layoutInnerRect.Width;
            this.Height = (int)layoutInnerRect.Height;
        }

        /// <summary>
        /// Only plain images lose their reference, while other sources such as clipart keep it, so
        /// HasContent stays true for them.
        /// </summary>
        public override void ClearContent()
        {
            if (this.ImageSource == FlexyImageSource.Image)
            {
                this.ImageRefId = null;
            }

            return;
        }
        public FlexyDataObject GetFlexyDataObject()
        {
            // Without an image reference, or when the provider returns no bitmap, the method
            // returns null.
            if (this.ImageRefId.HasContent())
            {
                var image = this.Parent.Composition.ImageProvider.GetBitmapImage(
                    true, this.GetFlexyImageRef(), new Size(200, 200));
                if (image != null)
                {
                    // The thumbnail keeps the bitmap's aspect ratio inside a 200x200 box, and
                    // Stretch.Fill fills exactly that fitted size.
                    var thumbnailRect = new Size(200, 200);
                    var innerSize = SizeUtils.GetInnerSize(
                        new Size(image.PixelWidth, image.PixelHeight), thumbnailRect);
                    var imageControl
                        = new Image
                              {
                                  Source = image,
                                  Stretch = Stretch.Fill,
                                  Width = innerSize.Width,
                                  Height = innerSize.Height
                              };
                    var dataObject = new FlexyDataObject
                                         {
                                             Thumbnail =
                                                 WindowsUtils.ConvertToBitmapSource(imageControl, 96, 96),
                                             DataInfo =
                                                 new FlexyImageDataObjectInfo(
                                                 this.GetFlexyImageRef())
                                         };
                    return dataObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the flexy image.
        /// </summary>
        /// <returns>A FlexyImage</returns>
        public FlexyImageRef GetFlexyImageRef()
        {
            // Commands is copied into a new list, so later changes to this item's commands do not
            // reach the returned reference.
            var flexyImage = new FlexyImageRef(this.ImageRefId, this.ImageSource)
                                 {
                                     Commands = this.Commands.ToList(),
                                     Angle = this.Rotation
                                 };

            return flexyImage;
        }


        public override bool HasContent()
        {
            // Base behaviour for image items: any non-empty reference counts as content, whatever
            // the source.
            return !string.IsNullOrEmpty(this.ImageRefId);
        }
        
        /// <summary>
        /// Loads the flexy image.
        /// </summary>
        /// <param name="imageRef">The image source.</param>
        public void LoadFromImageRef(FlexyImageRef imageRef)
        {
            this.ImageSource = imageRef.ImageSource;
            this.ImageRefId = imageRef.ImageRefId;
            // This throws if imageRef.Commands is null.
            this.Commands = imageRef.Commands.ToList();
            this.Rotation = imageRef.Angle;
        }

        #region Override FlexyPageItem

        /// <summary>
        /// Converts to designer element.
        /// </summary>
        /// <returns>A FlexyPageItemControl</returns>
        public override FlexyPageItemControl ToDesignerElement()
        {
            // Clipart always uses the clipart control in both designer and render mode; every
            // other source uses the image control.
            if (this.ImageSource == FlexyImageSource.Clipart)
            {
                return new FlexyClipartControl(this);
            }
            
            // A null render size and zero dpi create the editable designer version of the control.
            var imageControl = new FlexyImageControl(this, null, 0, 0);
            return imageControl;
        }

        /// <summary>
        /// Convert FlexyImage into a WPF object that can be rendered.
        /// </summary>
        /// <param name="renderSize">Size of the render.</param>
        /// <param name="dpiX">The dpi X.</param>
        /// <param name="dpiY">The dpi Y.</param>
        /// <returns>
        /// WPF Object
        /// </returns>
        public override FrameworkElement ToWpfElement(Size renderSize, int dpiX, int dpiY)
        {
            if (this.ImageSource == FlexyImageSource.Clipart)
            {
                return new FlexyClipartControl(this);
            }

            return new FlexyImageControl(this, renderSize, dpiX, dpiY);
        }

        protected override void AddAttributes(XElement r)
        {
            // The Type attribute names the item kind as "Image" in the saved XML.
            r.SetAttributeConvertedValue("Type", "Image");
            r.SetAttributeConvertedValue("Scale", this.Scale);
            r.SetAttributeConvertedValue("XOffsetInPerc", this.XOffsetInPerc);
            r.SetAttributeConvertedValue("YOffsetInPerc", this.YOffsetInPerc);
            r.SetAttributeConvertedValue("ImageRefId", this.ImageRefId);
            r.SetAttributeConvertedValue("ImageSource", this.ImageSource);
        
            // A null decorator id is written as an empty string, and loading also defaults a
            // missing one to empty.
            r.SetAttributeConvertedValue("DecoratorRefId", this.DecoratorRefId ?? string.Empty);
            r.SetAttributeConvertedValue("BorderBrush", this.BorderBrush);
            r.SetAttributeConvertedValue("BorderThickness", this.BorderThickness);
            r.SetAttributeConvertedValue("Commands", ImageCommandUtils.ConvertCommandsToString(this.Commands));
            r.SetAttributeConvertedValue("Rotation", this.Rotation);
            r.SetAttributeConvertedValue("FullLayoutRelativeWidth", this.FullLayoutRelativeWidth);
            r.SetAttributeConvertedValue("FullLayoutRelativeHeight", this.FullLayoutRelativeHeight);
        }

        /// <summary>
        /// Defaults must match the constructor's: scale 1, offsets int.MinValue, transparent border
        /// and empty commands.
        /// </summary>
        protected override void LoadAttributes(XElement node)
        {
            base.LoadAttributes(node);
            // The image-specific attributes are read after the base attributes, so they overwrite
            // anything the base loader set on the same properties.
            this.Scale = node.GetAttributeValueOrDefault("Scale", 1.0);
            this.XOffsetInPerc = node.GetAttributeValueOrDefault("XOffsetInPerc", int.MinValue);
            this.YOffsetInPerc = node.GetAttributeValueOrDefault("YOffsetInPerc", int.MinValue);
            this.ImageRefId = node.GetAttributeValueOrDefault("ImageRefId", string.Empty);
            this.ImageSource = node.GetAttributeEnumValueOrDefault("ImageSource", FlexyImageSource.Image);
            this.DecoratorRefId = node.GetAttributeValueOrDefault("DecoratorRefId", string.Empty);
            this.BorderBrush = node.GetAttributeBrushOrDefault("BorderBrush", Brushes.Transparent);
            this.BorderThickness = node.GetAttributeThicknessOrDefault("BorderThickness", default(Thickness));
            this.Rotation = node.GetAttributeValueOrDefault("Rotation", 0);
            
            this.FullLayoutRelativeWidth = node.GetAttributeValueOrDefault("FullLayoutRelativeWidth", 0d);
            this.FullLayoutRelativeHeight = node.GetAttributeValueOrDefault("FullLayoutRelativeHeight", 0d);

            // Commands are stored as one string attribute and parsed back into the collection.
            var commandString = node.GetAttributeValueOrDefault("Commands", string.Empty);
            this.Commands = ImageCommandUtils.ConvertStringToCommands(commandString);
        }
        #endregion
    }
}
