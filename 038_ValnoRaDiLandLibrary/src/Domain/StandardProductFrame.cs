using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A frame drawn from a PNG image of the frames folder whose transparent window shows the
    /// photo. Prepare measures the image and its window.
    /// </summary>
    public class StandardProductFrame : ProductFrame, IGraphicItemToPrepare
    {
        public StandardProductFrame(Session session)
            : base(session)
        { }

        public string DirectoryName
        {
            get { return GetPropertyValue<string>("DirectoryName"); }
            set { SetPropertyValue("DirectoryName", value); }
        }

        [Exportable(FileInFolder = "Frames")]
        public string FrameImage
        {
            get { return GetPropertyValue<string>("FrameImage"); }
            set { SetPropertyValue("FrameImage", value); }
        }

        public int FrameHeight
        {
            get { return GetPropertyValue<int>("FrameHeight"); }
            set { SetPropertyValue("FrameHeight", value); }
        }

        public int FrameWidth
        {
            get { return GetPropertyValue<int>("FrameWidth"); }
            set { SetPropertyValue("FrameWidth", value); }
        }

        public bool HasToPrepare
        {
            get { return GetPropertyValue<bool>("HasToPrepare"); }
            set { SetPropertyValue("HasToPrepare", value); }
        }

        public int ImageHeight
        {
            get { return GetPropertyValue<int>("ImageHeight"); }
            set { SetPropertyValue("ImageHeight", value); }
        }

        public int ImageWidth
        {
            get { return GetPropertyValue<int>("ImageWidth"); }
            set { SetPropertyValue("ImageWidth", value); }
        }

        public int ImageX
        {
            get { return GetPropertyValue<int>("ImageX"); }
            set { SetPropertyValue("ImageX", value); }
        }

        public int ImageY
        {
            get { return GetPropertyValue<int>("ImageY"); }
            set { SetPropertyValue("ImageY", value); }
        }

        public int Version
        {
            get { return GetPropertyValue<int>("Version"); }
            set { SetPropertyValue("Version", value); }
        }

        public FileInfoEx FrameFile
        {
            get
            {
                var directory = DiLandRepository.Current.FramesDirectory;
                if (DirectoryName.HasContent())
                {
                    directory = directory.GetChildDirectory(DirectoryName);
                }
                return directory.GetChildFile(FrameImage);
            }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            HasToPrepare = true;
        }

        /// <summary>
        /// The window's share of the frame applied to the photo's size.
        /// </summary>
        public override Size GetCropSize(Product product, OutputProfileChannel channel, Size originalSize)
        {
            if (FrameWidth <= 0 || FrameHeight <= 0)
            {
                return originalSize;
            }
            return SizeUtils.GetInnerSize(new Size(ImageWidth, ImageHeight), originalSize);
        }

        /// <summary>
        /// The frame scaled so that its window holds a photo of the given size.
        /// </summary>
        public override Size GetFrameSize(Product product, OutputProfileChannel channel, Size originalSize)
        {
            if (ImageWidth <= 0 || ImageHeight <= 0)
            {
                return originalSize;
            }
            double scale = Math.Max(originalSize.Width / ImageWidth, originalSize.Height / ImageHeight);
            return new Size(FrameWidth * scale, FrameHeight * scale);
        }

        public override FrameworkElement GetPreviewUIElement(Product product, OutputProfileChannel channel, BitmapSource image, Size size, bool applyCrop)
        {
            return CreateElement(image, size, applyCrop);
        }

        public override FrameworkElement GetUIElement(OrderLineImage image)
        {
            BitmapSource photo = ImagingUtils.GetBitmapImage(image.GetOriginalImageFile().FullName, false);
            return CreateElement(photo, new Size(FrameWidth, FrameHeight), image.ApplyCrop);
        }

        /// <summary>
        /// Copies the image into the frames folder (a name not yet there) and makes it the frame's.
        /// </summary>
        public void SetFrameImageByFile(FileInfoEx file)
        {
            var target = DiLandRepository.Current.FramesDirectory.GetExistingOrUniqueChildFile(file);
            file.CopyThroughtTo(target.FullName);
            DirectoryName = null;
            FrameImage = target.Name;
            HasToPrepare = true;
        }

        /// <summary>
        /// The languages a file name ends with, as "frame_it_en": the two-letter tokens after the
        /// first one become the supported languages.
        /// </summary>
        public void SetSupportedLanguagesByName(string name)
        {
            var languages = name.Split('_').Skip(1).Where(x => x.Length == 2).Select(x => x.ToLowerInvariant()).ToList();
            if (languages.Count > 0)
            {
                SupportedLanguages = String.Join(",", languages);
            }
        }

        /// <summary>
        /// The frame of the same name in the same category that is wider than tall (horizontal) or
        /// not; this frame when it has that shape or has no such sibling.
        /// </summary>
        public StandardProductFrame GetHorizontalOrVertical(bool horizontal)
        {
            if ((FrameWidth >= FrameHeight) == horizontal || Parent == null)
            {
                return this;
            }
            return Parent.Children.OfType<StandardProductFrame>()
                .FirstOrDefault(x => x != this && x.Name == Name && (x.FrameWidth >= x.FrameHeight) == horizontal) ?? this;
        }

        /// <summary>
        /// Whether the frame has its image: a theme's page may have none.
        /// </summary>
        public bool IsValid()
        {
            return FrameImage.HasContent() && FrameFile.Exists;
        }

        public void Prepare()
        {
            string fileName = FrameFile.FullName;
            var imagePosition = ImagingUtils.GetImagePositionInsideFrame(fileName, 235);
            Size size = ImagingUtils.GetImageSizeInPixel(fileName);
            ImageX = imagePosition.X;
            ImageY = imagePosition.Y;
            ImageWidth = imagePosition.Width;
            ImageHeight = imagePosition.Height;
            FrameWidth = (int)size.Width;
            FrameHeight = (int)size.Height;
        }

        /// <summary>
        /// The photo placed in the frame's window with the frame image over it, at the given size.
        /// </summary>
        private FrameworkElement CreateElement(BitmapSource photo, Size size, bool applyCrop)
        {
            double scaleX = FrameWidth > 0 ? size.Width / FrameWidth : 1;
            double scaleY = FrameHeight > 0 ? size.Height / FrameHeight : 1;
            var canvas = new Canvas { Width = size.Width, Height = size.Height, ClipToBounds = true };
            var photoElement = new Image
            {
                Source = photo,
                Stretch = applyCrop ? Stretch.UniformToFill : Stretch.Uniform,
                Width = ImageWidth * scaleX,
                Height = ImageHeight * scaleY
            };
            Canvas.SetLeft(photoElement, ImageX * scaleX);
            Canvas.SetTop(photoElement, ImageY * scaleY);
            canvas.Children.Add(photoElement);
            var frameElement = new Image { Source = ImagingUtils.GetBitmapImage(FrameFile.FullName, true), Stretch = Stretch.Fill, Width = size.Width, Height = size.Height };
            canvas.Children.Add(frameElement);
            return canvas;
        }
    }
}
