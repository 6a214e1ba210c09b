/*
 * Loads the account and customer information from the remote service, using the SelvaLor output
 * profile's account code, user name and password. It does so only while no such information is
 * loaded.
 */
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.SelvaLor;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ReadAccountAndCustomerInformationViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            return DiLandApp.Core.AccountAndCustomerInformation == null;
        }

        protected override void OnExecute()
        {
            OrderViewState viewState = ViewNavigator.ViewState;

            using (var uow = new UnitOfWork())
            {
                var ops = DomainHelper.GetOutputProfiles(uow);
                SelvaLorOutputProfile selvaLorOP = ops.OfType<SelvaLorOutputProfile>().FirstOrDefault();
                // With no SelvaLor profile the information stays null, so steps that test it for
                // null, such as the login step, still apply.
                if (selvaLorOP != null)
                {
                    DiLandApp.Core.AccountAndCustomerInformation = ProxyManager.GetProxies().RemoteService.GetAccountAndCustomerInformation(selvaLorOP.AccountCode, selvaLorOP.UserName, selvaLorOP.Password);
                }
            }
        }
    }
}
