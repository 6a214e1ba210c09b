using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// The orders written for the lab that are still waiting in the destination folder, where
    /// the lab's software collects them.
    /// </summary>
    public class LannelixTransferOrdersView : OrderViewBase
    {
        public LannelixTransferOrdersView(string destination)
        {
            this.Content = new ListBox
            {
                ItemsSource = Directory.Exists(destination) ? Directory.GetDirectories(destination).Select(Path.GetFileName).OrderBy(x => x).ToList() : null
            };
        }
    }
}
