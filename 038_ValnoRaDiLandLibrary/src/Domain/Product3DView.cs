using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// One 3D view a gadget is previewed in: its images, the 3D model file, where the camera looks
    /// from and where the photo's viewport lies on the preview.
    /// </summary>
    public class Product3DView : DomainObject
    {
        public Product3DView(Session session)
            : base(session)
        { }

        [Association]
        public Product Product
        {
            get { return GetPropertyValue<Product>("Product"); }
            set { SetPropertyValue("Product", value); }
        }

        [Exportable]
        public int Position
        {
            get { return GetPropertyValue<int>("Position"); }
            set { SetPropertyValue("Position", value); }
        }

        [Exportable]
        public string PreviewImage
        {
            get { return GetPropertyValue<string>("PreviewImage"); }
            set { SetPropertyValue("PreviewImage", value); }
        }

        [Exportable]
        public string ImagePositionOpacityMask
        {
            get { return GetPropertyValue<string>("ImagePositionOpacityMask"); }
            set { SetPropertyValue("ImagePositionOpacityMask", value); }
        }

        [Exportable]
        public string OverlayImage
        {
            get { return GetPropertyValue<string>("OverlayImage"); }
            set { SetPropertyValue("OverlayImage", value); }
        }

        [Exportable]
        public string Viewport3DFile
        {
            get { return GetPropertyValue<string>("Viewport3DFile"); }
            set { SetPropertyValue("Viewport3DFile", value); }
        }

        [Exportable]
        public double CameraAttitude
        {
            get { return GetPropertyValue<double>("CameraAttitude"); }
            set { SetPropertyValue("CameraAttitude", value); }
        }

        [Exportable]
        public double CameraBank
        {
            get { return GetPropertyValue<double>("CameraBank"); }
            set { SetPropertyValue("CameraBank", value); }
        }

        [Exportable]
        public double CameraDistance
        {
            get { return GetPropertyValue<double>("CameraDistance"); }
            set { SetPropertyValue("CameraDistance", value); }
        }

        [Exportable]
        public double CameraHeading
        {
            get { return GetPropertyValue<double>("CameraHeading"); }
            set { SetPropertyValue("CameraHeading", value); }
        }

        [Exportable]
        public double CameraOffsetX
        {
            get { return GetPropertyValue<double>("CameraOffsetX"); }
            set { SetPropertyValue("CameraOffsetX", value); }
        }

        [Exportable]
        public double CameraOffsetY
        {
            get { return GetPropertyValue<double>("CameraOffsetY"); }
            set { SetPropertyValue("CameraOffsetY", value); }
        }

        [Exportable]
        public double CameraOffsetZ
        {
            get { return GetPropertyValue<double>("CameraOffsetZ"); }
            set { SetPropertyValue("CameraOffsetZ", value); }
        }

        [Exportable]
        public double ViewportRotationAngle
        {
            get { return GetPropertyValue<double>("ViewportRotationAngle"); }
            set { SetPropertyValue("ViewportRotationAngle", value); }
        }

        [Exportable]
        public double ViewportScaleX
        {
            get { return GetPropertyValue<double>("ViewportScaleX"); }
            set { SetPropertyValue("ViewportScaleX", value); }
        }

        [Exportable]
        public double ViewportScaleY
        {
            get { return GetPropertyValue<double>("ViewportScaleY"); }
            set { SetPropertyValue("ViewportScaleY", value); }
        }

        [Exportable]
        public double ViewportX
        {
            get { return GetPropertyValue<double>("ViewportX"); }
            set { SetPropertyValue("ViewportX", value); }
        }

        [Exportable]
        public double ViewportY
        {
            get { return GetPropertyValue<double>("ViewportY"); }
            set { SetPropertyValue("ViewportY", value); }
        }

        /// <summary>
        /// Puts the viewport back where it starts: not moved, not turned, not scaled.
        /// </summary>
        public void ResetViewportParameters()
        {
            ViewportX = 0;
            ViewportY = 0;
            ViewportRotationAngle = 0;
            ViewportScaleX = 1;
            ViewportScaleY = 1;
        }
    }
}
