/*
 * A page item that shows one clipart image, identified by a reference id and loaded through an
 * image provider. It can be built from a FlexyImage model, taking the provider from the model's
 * page composition, or directly from an id and a provider. When the template is applied, the
 * bitmap goes into the template's image part. ToFlexyPageItem turns the control back into a
 * FlexyImage marked as Clipart.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValnoRa.Base;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    public class FlexyClipartControl : FlexyPageItemControl
    {
        private readonly FlexyImageProvider imageProvider;
        private readonly string imageRefId;

        private Image image;
        static FlexyClipartControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexyClipartControl), new FrameworkPropertyMetadata(typeof(FlexyClipartControl)));
        }

        public FlexyClipartControl(FlexyImage fImage): base(fImage)
        {
            imageRefId = fImage.ImageRefId;
            // The provider is reached through the model's parent page and composition, so
            // fImage.Parent must already be set.
            imageProvider = fImage.Parent.Composition.ImageProvider;
            DataContext = this;
        }

        /// <summary>
        /// This constructor has no model, so the base class is built through its parameterless
        /// constructor.
        /// </summary>
        public FlexyClipartControl(string imageRefId, FlexyImageProvider imageProvider)
        {
            this.imageRefId = imageRefId;
            this.imageProvider = imageProvider;
            DataContext = this;
        }

        public override bool SupportsSameAngleDetection
        {
            get { return false; }
        }

        public override bool CanEdit()
        {
            return false;
        }

        protected override FlexyPageItemAdornerControl GetAdornerControlInternal(FlexyEditPageMode editPageMode)
        {
            // Outside Creative mode no adorner is returned, so there are no editing handles in
            // other modes.
            if (editPageMode == FlexyEditPageMode.Creative)
                return new FlexyGenericAdornerControl(editPageMode);

            return null;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must contain an Image named PART_Image, since the cast result is used
            // at once.
            image = (Image)GetTemplateChild("PART_Image");
            image.Stretch = Stretch.Uniform;
            image.Source = imageProvider.GetBitmapImage(false, imageRefId, FlexyImageSource.Clipart, Size.Empty, null, 0);
        }

        public override FlexyPageItem ToFlexyPageItem(FlexyPage parent)
        {
            // The new model gets only the reference id and the Clipart source from this control.
            return new FlexyImage(parent, null) {ImageRefId = imageRefId, ImageSource = FlexyImageSource.Clipart};
        }

        protected override Size GetRealObjectSize()
        {
            // The real size comes from the provider's data for the image, not from the control's
            // current layout size.
            return imageProvider.GetImageSize(imageRefId, FlexyImageSource.Clipart);
        }
    }
}
