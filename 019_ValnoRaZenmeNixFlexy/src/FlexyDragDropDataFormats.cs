/*
 * Holds string constants naming custom drag-and-drop formats for backgrounds, controls, images and
 * text.
 */
namespace ValnoRa.ZenmeNix.Flexy
{
    public static class FlexyDragDropDataFormats
    {
        public const string Background = "fBackground";
        public const string Control = "fControl";
        public const string Image = "fImage";
        public const string Text = "fText";
    }
}
