/*
 * Shows the Lannelix order transfer view with the next-view button forced hidden. The view is
 * pointed at the destination of the first Lannelix output profile found.
 */
using System.Linq;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Lannelix;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// View step che permette di trasferire gli order direttamente su Lannelix
    /// </summary>
    internal class LannelixTransferOrdersViewStep : OrderViewStep
    {

        #region Constructors (1) 
        public LannelixTransferOrdersViewStep()
        {
            Title = "S_Views_TransferOrders_Title";
            ForceHideActivateNextViewButton = true;
        }
        #endregion Constructors 

        protected override FrameworkElement GetOrderContent()
        {
            // The session lives only while the profile is read, and the view is given only the
            // destination, not the profile itself.
            using (var session = new Session())
            {
                //Recupero l'output profile di destinazione
                var outputProfile = DomainHelper.GetOutputProfiles(session).FirstOrDefault(x => x is LannelixOutputProfile) as LannelixOutputProfile;
                return new LannelixTransferOrdersView(outputProfile.Destination);
            }
        }

    }
}
