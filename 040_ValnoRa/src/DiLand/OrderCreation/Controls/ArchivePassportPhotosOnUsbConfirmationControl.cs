using System.Windows;
using System.Windows.Controls;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    /// <summary>
    /// The paid option's confirmation: its message, the price it adds and the customer's
    /// responsibilities.
    /// </summary>
    public class ArchivePassportPhotosOnUsbConfirmationControl : UserControl
    {
        public ArchivePassportPhotosOnUsbConfirmationControl(string message, string responsibilities, decimal price)
        {
            var panel = new StackPanel { MaxWidth = 800 };
            panel.Children.Add(new TextBlock { Text = LocManager.GetString(message), TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock { Text = price.ToString("C"), FontWeight = FontWeights.Bold, Margin = new Thickness(0, 10, 0, 10) });
            panel.Children.Add(new TextBlock { Text = LocManager.GetString(responsibilities), TextWrapping = TextWrapping.Wrap });
            Content = panel;
        }
    }
}
