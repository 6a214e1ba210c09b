namespace ValnoRa.Base.Imaging
{
    /// <summary>
    /// How ImagePreparer fits the cropped image into the destination size.
    /// </summary>
    public enum ImagePreparerStretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill,
        UniformToFit,
        UniformWithWhiteBorders,
        ZoomOutCut
    }
}
