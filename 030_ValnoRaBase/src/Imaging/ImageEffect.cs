namespace ValnoRa.Base.Imaging
{
    /// <summary>
    /// Effects that an image effect service may support; None means no effect.
    /// </summary>
    public enum ImageEffect
    {
        None,
        BlackAndWhite,
        AutoColor,
        AutoContrast,
        AutoLevels,
        AutoWhiteBalance,
        Brightness,
        Contrast,
        Intensity,
        Hue,
        Saturation,
        Sharpen,
        Gamma,
        Red,
        Green,
        Blue,
        Sepia,
        FineRotation,
        Filter,
        LanrenexMaticRedEye,
        LanrenexMaticEnhance,
        LanrenexMaticIntensity,
        LanrenexMaticWhite,
        LanrenexMaticBlack,
        LanrenexMaticSigma,
        LanrenexMaticFillLight,
        LanrenexMaticFillLightIntensity,
        LanrenexMaticColorCorrection,
        FaceCorrectionOnOff,
    }
}
