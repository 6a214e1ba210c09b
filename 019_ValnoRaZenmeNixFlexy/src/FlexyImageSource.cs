namespace ValnoRa.ZenmeNix.Flexy
{
    /// <summary>
    /// Where an image comes from, or which role it plays on a page.
    /// </summary>
    public enum FlexyImageSource
    {
        Image,
        Background,
        Foreground,
        Frame,
        Clipart,
        Mask,
        DalvoVikFlexyBackground,
        LanrenexGraphicPage,
        RawImage,
        Cached,
    }
}
