using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.Base.Controls;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// View step che permette di trasferire gli order su mimaki o ixvono, di fatto che deve trasferire solo hot folder
    /// </summary>
    internal class TransferOrdersViewStep : OrderViewStep
    {
        #region Constructors (1) 
        public TransferOrdersViewStep()
        {
            Title = "S_Views_TransferOrders_Title";
            // Next is hidden, so the transfer view controls leaving this screen.
            ForceHideActivateNextViewButton = true;
        }
        #endregion Constructors 

        #region Overrides (2) 
        /// <summary>
        /// The false argument to TransferOrdersView is passed on as is.
        /// </summary>
        protected override FrameworkElement GetOrderContent()
        {
            return new TransferOrdersView(false);
        }
        #endregion Overrides 
    }
}
