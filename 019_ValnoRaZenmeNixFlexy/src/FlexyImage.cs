/*
 * An image item on a flexy page: it holds a reference to picture content (id, source, edit
 * commands, rotation) plus placement and border settings, and saves and restores them as XML
 * attributes. The image provider of the parent page's composition supplies the pixel size for
 * ApplyUniform and the bitmap for GetFlexyDataObject's thumbnail. GetFlexyImageRef packs the
 * content into a FlexyImageRef and LoadFromImageRef copies one back, each making a fresh command
 * list. Clipart sources render through FlexyClipartControl and all other sources through
 * FlexyImageControl.
 */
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
using ValnoRa.Base.Utils;

namespace ValnoRa.ZenmeNix.Flexy {
	using Controls;

	public class FlexyImage : FlexyPageItem {
		public FlexyImage(FlexyPage parent = null, XElement node = null)
			: base(parent) {
			this.Scale = 1;
			// Int32.MinValue is also what LoadAttributes uses when XOffsetInPerc or YOffsetInPerc
			// is absent, so a new item and one read from XML without offsets carry the same value.
			this.XOffsetInPerc = Int32.MinValue;
			this.YOffsetInPerc = Int32.MinValue;
			this.BorderBrush = Brushes.Transparent;
			this.BorderThickness = new Thickness(0);

			if (node != null) {
				this.LoadFromNode(node);
			} else {
				// With no node, an empty list gives GetFlexyImageRef a non-null collection to
				// copy.
				this.Commands = new List<ImageCommand>();
			}
		}

		public Brush BorderBrush { get; set; }

		public Thickness BorderThickness { get; set; }

		public ICollection<ImageCommand> Commands { get; set; }

		public string DecoratorRefId { get; set; }

		public double FullLayoutRelativeHeight { get; set; }

		public double FullLayoutRelativeWidth { get; set; }

		public string ImageRefId { get; set; }

		/// <summary>
		/// Drawn over the other items (038).
		/// </summary>
		public bool IsForeground { get; set; }

		/// <summary>
		/// Holds the customer's own photo, not a graphic of the layout (038).
		/// </summary>
		public bool IsUserImage {
			get { return ImageSource == FlexyImageSource.Image || ImageSource == FlexyImageSource.Photo || ImageSource == FlexyImageSource.UserImage; }
		}

		public FlexyImageSource ImageSource { get; set; }

		public int Rotation { get; set; }

		public double Scale { get; set; }

		public FlexyImageStretchMode StretchMode { get; set; }

		public int XOffsetInPerc { get; set; }

		public int YOffsetInPerc { get; set; }

		internal override bool HasToCreateNewRenderCanvas {
			get {
				return true;
			}
		}

		public void ApplyUniform() {
			// The size comes from the image itself, not from the item's frame; an empty size
			// returns early and leaves position and size untouched.
			var imageSize = this.Parent.Composition.ImageProvider.GetImageSize(this.ImageRefId, this.ImageSource);
			if (imageSize.IsEmpty) {
				return;
			}

			var outRect = SizeUtils.GetInnerRect(new Rect(X, Y, Width, Height), imageSize);
			// The ratios use the old frame, so they must be taken before X, Y, Width and Height
			// are overwritten below; for a Width of 400 and an inner rect 200 wide the ratio is 2.
			this.FullLayoutRelativeWidth = this.Width/outRect.Width;
			this.FullLayoutRelativeHeight = this.Height/outRect.Height;

			// The cast drops fractions, so an inner X of 12.7 is stored as 12.
			this.X = (int) outRect.X;
			this.Y = (int) outRect.Y;
			this.Width = (int) outRect.Width;
			this.Height = (int) outRect.Height;
		}

		public override void ClearContent() {
			// Only the Image source clears its reference; Photo, Clipart and the other sources
			// keep their ImageRefId.
			switch (this.ImageSource) {
				case FlexyImageSource.Image:
					this.ImageRefId = null;
					break;
			}
		}

		public FlexyDataObject GetFlexyDataObject() {
			// Null is returned when no ImageRefId is set or the provider gives no bitmap.
			if (StringUtils.HasContent(this.ImageRefId)) {
				var image = this.Parent.Composition.ImageProvider.GetBitmapImage(true, this.GetFlexyImageRef(), new Size(200, 200));
				if (image != null) {
					Size maxSize = new Size(200, 200);
					// The thumbnail control gets the bitmap's width and height fitted to a 200 by
					// 200 bound, and is then rendered at 96 by 96 dpi.
					Size size = SizeUtils.GetInnerSize(new Size(image.Width, image.Height), maxSize);
					var realImage = new Image {
						Source = image,
						Stretch = Stretch.Uniform,
						Width = size.Width,
						Height = size.Height
					};
					return new FlexyDataObject {
						Thumbnail = WindowsUtils.ConvertToBitmapSource(realImage, 96, 96),
						DataInfo = new FlexyImageDataObjectInfo(this.GetFlexyImageRef())
					};
				}
			}
			return null;
		}

		public FlexyImageRef GetFlexyImageRef() {
			// ToList copies the commands, so later edits to the returned ref's list do not change
			// this item's Commands.
			return new FlexyImageRef(this.ImageRefId, this.ImageSource) {
				Commands = this.Commands.ToList(),
				Angle = this.Rotation
			};
		}

		public override bool HasContent() {
			// Null or empty counts as no content; LoadAttributes stores an empty string when
			// ImageRefId is missing, so such an item reports false.
			return !String.IsNullOrEmpty(this.ImageRefId);
		}

		public void LoadFromImageRef(FlexyImageRef imageRef) {
			this.ImageSource = imageRef.ImageSource;
			this.ImageRefId = imageRef.ImageRefId;
			// The copy works the same way in this direction: the item keeps its own list,
			// independent of the ref passed in.
			this.Commands = imageRef.Commands.ToList();
			this.Rotation = imageRef.Angle;
		}

		public override FlexyPageItemControl ToDesignerElement() {
			var imageProvider = this.Parent.Composition.ImageProvider;
			if (this.ImageSource == FlexyImageSource.Clipart) {
				return new FlexyClipartControl(this);
			}

			// The designer control gets no render size and zero dpi; ToWpfElement passes real
			// render values to the same constructor.
			return new FlexyImageControl(this, null, 0, 0);
		}

		public override FrameworkElement ToWpfElement(Size renderSize, int dpiX, int dpiY) {
			var imageProvider = this.Parent.Composition.ImageProvider;
			if (this.ImageSource == FlexyImageSource.Clipart) {
				return new FlexyClipartControl(this);
			}

			return new FlexyImageControl(this, renderSize, dpiX, dpiY);
		}

		protected override void AddAttributes(XElement r) {
			r.SetAttributeConvertedValue("Type", "Image");
			r.SetAttributeConvertedValue("Scale", Scale);
			r.SetAttributeConvertedValue("XOffsetInPerc", this.XOffsetInPerc);
			r.SetAttributeConvertedValue("YOffsetInPerc", this.YOffsetInPerc);
			r.SetAttributeConvertedValue("ImageRefId", this.ImageRefId);
			r.SetAttributeConvertedValue("ImageSource", this.ImageSource);
			r.SetAttributeConvertedValue("DecoratorRefId", this.DecoratorRefId ?? string.Empty);
			r.SetAttributeConvertedValue("BorderBrush", this.BorderBrush);
			r.SetAttributeConvertedValue("BorderThickness", this.BorderThickness);
			// The commands are stored as one string; LoadAttributes turns it back with
			// ImageCommandUtils.ConvertStringToCommands.
			r.SetAttributeConvertedValue("Commands", ImageCommandUtils.ConvertCommandsToString(this.Commands));
			r.SetAttributeConvertedValue("Rotation", this.Rotation);
			r.SetAttributeConvertedValue("StretchMode", this.StretchMode);
			r.SetAttributeConvertedValue("FullLayoutRelativeWidth", this.FullLayoutRelativeWidth);
			r.SetAttributeConvertedValue("FullLayoutRelativeHeight", this.FullLayoutRelativeHeight);
		}

		protected override void LoadAttributes(XElement node) {
			// The base attributes are read first and the image attributes after them; every
			// attribute has a default, so an element missing any of them still loads.
			base.LoadAttributes(node);
			this.Scale = node.GetAttributeValueOrDefault("Scale", 1.0);
			this.XOffsetInPerc = node.GetAttributeValueOrDefault("XOffsetInPerc", Int32.MinValue);
			this.YOffsetInPerc = node.GetAttributeValueOrDefault("YOffsetInPerc", Int32.MinValue);
			this.ImageRefId = node.GetAttributeValueOrDefault("ImageRefId", string.Empty);
			this.ImageSource = node.GetAttributeEnumValueOrDefault("ImageSource", FlexyImageSource.Image);
			this.DecoratorRefId = node.GetAttributeValueOrDefault("DecoratorRefId", string.Empty);
			this.BorderBrush = node.GetAttributeBrushOrDefault("BorderBrush", Brushes.White);
			this.BorderThickness = node.GetAttributeThicknessOrDefault("BorderThickness", new Thickness(0));
			this.Rotation = node.GetAttributeValueOrDefault("Rotation", 0);
			this.StretchMode = node.GetAttributeEnumValueOrDefault("StretchMode", FlexyImageStretchMode.UniformToFill);
			this.FullLayoutRelativeWidth = node.GetAttributeValueOrDefault("FullLayoutRelativeWidth", 0.0);
			this.FullLayoutRelativeHeight = node.GetAttributeValueOrDefault("FullLayoutRelativeHeight", 0.0);
			string value = node.GetAttributeValueOrDefault("Commands", string.Empty);
			this.Commands = ImageCommandUtils.ConvertStringToCommands(value);
		}
	}
}
