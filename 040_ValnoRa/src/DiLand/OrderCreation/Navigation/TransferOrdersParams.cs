/*
 * Holds one settable OutputProfileKey typed as object; it starts null and the class itself checks
 * nothing stored in it.
 */
using ValnoRa.Base.IO;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation
{
    public class TransferOrdersParams
    {
        public object OutputProfileKey { get; set; }
    }
}
