/*
 * A page item that shows a clipart image by reference id, fetched through a FlexyImageProvider.
 * Built from a FlexyImage model, it also takes that model's flags and angle through the base
 * constructor; built from an id and a provider alone, it keeps the base defaults. It cannot be
 * edited and gets an adorner only in Creative mode. It reports the clipart's own size, so the base
 * AutoWidth can keep the aspect ratio.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Threading;
using ValnoRa.Base.Extensions;

namespace ValnoRa.ZenmeNix.Flexy.Controls {
    public class FlexyClipartControl : FlexyPageItemControl {
        public FlexyClipartControl(FlexyImage fImage) : base(fImage) {
            DefaultStyleKey = typeof(FlexyClipartControl);
            imageRefId = fImage.ImageRefId;
            imageProvider = fImage.Parent.Composition.ImageProvider;
            DataContext = this;
        }

        public FlexyClipartControl(string imageRefId, FlexyImageProvider imageProvider) {
            DefaultStyleKey = typeof(FlexyClipartControl);
            this.imageRefId = imageRefId;
            this.imageProvider = imageProvider;
            DataContext = this;
        }

        public override bool SupportsSameAngleDetection {
            get { return false; }
        }

        public override bool CanEdit() {
            return false;
        }

        protected override FlexyPageItemAdornerControl GetAdornerControlInternal(FlexyEditPageMode editPageMode) {
            if (editPageMode == FlexyEditPageMode.Creative) {
                return new FlexyGenericAdornerControl(editPageMode, this);
            }
            return null;
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // The template must supply an Image named PART_Image, since the cast and the next line
            // rely on it; the bitmap is requested at 700 by 700, and Uniform stretch keeps its
            // proportions inside the item.
            var thSize = new Size(700, 700);
            image = (Image)GetTemplateChild("PART_Image");
            image.Stretch = Stretch.Uniform;
            image.Source = imageProvider.GetBitmapImage(false, imageRefId, FlexyImageSource.Clipart, thSize, null, 0);
        }

        public override FlexyPageItem ToFlexyPageItem(FlexyPage parent) {
            // Only the reference id and the clipart source are carried into the new model here.
            return new FlexyImage(parent, null) {
                ImageRefId = imageRefId,
                ImageSource = FlexyImageSource.Clipart
            };
        }

        protected override Size GetRealObjectSize() {
            return imageProvider.GetImageSize(imageRefId, FlexyImageSource.Clipart);
        }

        readonly string imageRefId;
        readonly FlexyImageProvider imageProvider;
        Image image;
    }
}
