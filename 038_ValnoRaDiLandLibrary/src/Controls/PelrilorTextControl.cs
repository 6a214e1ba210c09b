using System.Windows;
using System.Windows.Controls;

namespace ValnoRa.DiLand.Library.Controls
{
    /// <summary>
    /// The caption of a round badge: the text centred in the lower part of the circle.
    /// </summary>
    public class PelrilorTextControl : TextBlock
    {
        public PelrilorTextControl()
        {
            TextAlignment = TextAlignment.Center;
            TextWrapping = TextWrapping.Wrap;
            Padding = new Thickness(0, 0, 0, 10);
            VerticalAlignment = VerticalAlignment.Bottom;
        }
    }
}
