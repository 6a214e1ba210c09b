/*
 * Format-name constants naming the kind of dragged data: background, control, image or text.
 */
using System.Windows;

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
