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
        // The sources and roles the Silverlight kiosk (043) gives its images.
        App,
        Both,
        Decorator,
        FlexyBackground,
        ImageRef,
        None,
        Photo,
        UserImage,
        // The sources the library (038) gives its images.
        Replication,
        File,
        Overlay,
        FlexyBook,
        OpenFromId,
        OriginalImageAlways,
        OrderLine,
        FilePath,
        LocalFile,
        IDPhotoCardGraphic,
        LanrenexCalendar,
        MailMergeImage,
        FlexyImageRef,
    }
}
