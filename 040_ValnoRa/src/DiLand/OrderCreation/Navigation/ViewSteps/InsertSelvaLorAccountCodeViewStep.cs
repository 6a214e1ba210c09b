/*
 * Asks for the SelvaLor account code when no SelvaLor output profile exists or its code is empty.
 * The remote service checks an entered code. Only a non-empty code that passes this check is
 * written to the profile and committed; a missing profile is created under the home configuration
 * first.
 */
using System.Windows;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.SelvaLor;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WebReferences;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class InsertSelvaLorAccountCodeViewStep : InputValueViewStep
    {
        public InsertSelvaLorAccountCodeViewStep()
        {
            Title = "S_Views_InsertSelvaLorAccountCode_Title"; 
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override bool Display()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            // A short-lived unit of work is disposed right after the check, which is enough
            // because nothing is saved here.
            using (var uow = new UnitOfWork())
            {
                var ops = DomainHelper.GetOutputProfiles(uow);
                SelvaLorOutputProfile selvaLorOP = ops.OfType<SelvaLorOutputProfile>().FirstOrDefault();
                return selvaLorOP == null || StringUtils.IsNullOrEmpty(selvaLorOP.AccountCode);
            }
        }

        protected override string GetDefaultValue()
        {
            return string.Empty;
        }

        protected override string GetHeader()
        {
            return "S_Views_InsertSelvaLorAccountCode_Header" ; 
        }

        protected override bool OnInputValue(DependencyObject owner, string value)
        {
            // A null or empty value goes straight to the empty-account message and returns false,
            // so the input is rejected.
            if (!string.IsNullOrEmpty(value))
            {
                var proxies = ProxyManager.GetProxies();
                var remoteService = proxies.RemoteService;
                // Nothing is written unless the remote service accepts the code.
                if (!remoteService.IsAccountCodeValid(value))
                {
                    ViewUtils.DisplayMessage(owner, "S_Views_InsertSelvaLorAccountCode_AccountIsNotValid");
                    return false;
                }

                OrderViewState viewState = ViewNavigator.ViewState;
                // Saving goes through the view state's shared unit of work rather than a new one,
                // so the committed profile belongs to that session.
                var uow = viewState.UnitOfWork;
                var ops = DomainHelper.GetOutputProfiles(uow);
                SelvaLorOutputProfile selvaLorOP = ops.OfType<SelvaLorOutputProfile>().FirstOrDefault();
                if (selvaLorOP == null)
                    selvaLorOP = new SelvaLorOutputProfile(uow) { ConfigurationCode = DomainGlobal.HomeConfigurationName };

                selvaLorOP.AccountCode = value;
                
                uow.CommitChanges();

                return true;
            }

            ViewUtils.DisplayMessage(owner, "S_Views_InsertSelvaLorAccountCode_AccountIsEmpty");
            return false;
        }

    }
}
