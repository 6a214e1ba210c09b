namespace ValnoRa.Base.Controls
{
    /// <summary>
    /// How a photo is shown and edited in the photo-edit controls.
    /// </summary>
    public enum PhotoPreviewMode
    {
        None,
        Auto,
        BasedOnOrderLine,
        Copy,
        Crop,
        Default,
        DefaultCrop,
        DefaultCropOrPreview,
        Digital,
        Editing,
        LiveSettings,
        MouseRedEye,
        Normal,
        Original,
        PhotoPreview,
        Preview,
        PreviewInCell,
        Product,
        RedEye,
        RedEyeCorrection,
        Selected,
        Selection,
        Sized,
        TagsController,
        Thumbnail,
        Tilt,
        TouchRedEye,
        Warning,
        Zoom
    }
}
