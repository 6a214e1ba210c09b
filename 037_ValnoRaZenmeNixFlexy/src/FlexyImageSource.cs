/*
 * Roles or origins an image in the Flexy model can have.
 */
namespace ValnoRa.ZenmeNix.Flexy
{
    public enum FlexyImageSource
    {
        Image,
        Background,
        Foreground,
        Mask,
        Clipart,
        Frame,
        DalvoVikFlexyBackground,
        LanrenexGraphicPage
    }
}
