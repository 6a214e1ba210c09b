using System.Windows.Media;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// The brushes of the background colours of catalogue buttons.
    /// </summary>
    public static class BackgroundColorExtensions
    {
        /// <summary>
        /// The colour's brush; Default gives a transparent one (the button's own look).
        /// </summary>
        public static Brush ConvertBackgroundColorToBrush(this BackgroundColor backgroundColor)
        {
            switch (backgroundColor)
            {
                case BackgroundColor.Blue: return new SolidColorBrush(Color.FromRgb(0x1B, 0xA1, 0xE2));
                case BackgroundColor.Brown: return new SolidColorBrush(Color.FromRgb(0xA0, 0x50, 0x00));
                case BackgroundColor.Green: return new SolidColorBrush(Color.FromRgb(0x33, 0x99, 0x33));
                case BackgroundColor.Pink: return new SolidColorBrush(Color.FromRgb(0xE6, 0x71, 0xB8));
                case BackgroundColor.Purple: return new SolidColorBrush(Color.FromRgb(0xA2, 0x00, 0xFF));
                case BackgroundColor.Red: return new SolidColorBrush(Color.FromRgb(0xE5, 0x14, 0x00));
                case BackgroundColor.DarkGrey: return new SolidColorBrush(Color.FromRgb(0x4D, 0x4D, 0x4D));
                case BackgroundColor.Teal: return new SolidColorBrush(Color.FromRgb(0x00, 0xAB, 0xA9));
                case BackgroundColor.Lime: return new SolidColorBrush(Color.FromRgb(0x8C, 0xBF, 0x26));
                case BackgroundColor.Magenta: return new SolidColorBrush(Color.FromRgb(0xFF, 0x00, 0x97));
                case BackgroundColor.Mango: return new SolidColorBrush(Color.FromRgb(0xF0, 0x96, 0x09));
                case BackgroundColor.DarkBlue: return new SolidColorBrush(Color.FromRgb(0x1B, 0x58, 0xB8));
                case BackgroundColor.Orange: return new SolidColorBrush(Color.FromRgb(0xFF, 0x8C, 0x00));
                default: return Brushes.Transparent;
            }
        }
    }
}
