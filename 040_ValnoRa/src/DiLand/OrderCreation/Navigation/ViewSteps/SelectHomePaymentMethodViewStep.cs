/*
 * Offers the home payment methods that both the account information and the order's home shipping
 * method allow, and records the choice on the order. PayPal and PayNl start a PayPalViewTask. Cash
 * by delivery also copies the account's fee into the view state. Every other choice moves straight
 * to the next view.
 */
using System;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WebReferences.RemoteServiceProxy;
using ValnoRa.DiLand.WebReferences;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectHomePaymentMethodViewStep : SelectOptionViewStep
    {
        public SelectHomePaymentMethodViewStep()
        {
            Title = "S_Views_SelectHomePaymentMethod_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            var account = DiLandApp.Core.AccountAndCustomerInformation;
            bool supportsPayPal = false;
            bool supportsPayNl = false;
            bool supportsCashByDelivery = false;
            bool supportsInvoice = false;
            // Pay in the shop starts as true, so an order without a home shipping method offers
            // only that option.
            bool supportsPayInTheShop = true;

            var sm = ViewNavigator.ViewState.Order.HomeShippingMethod;
            if (sm != null)
            {
                // PayPal and PayNl each need an account that supports them and a shipping method
                // that allows them. Cash by delivery needs an account plus shipping support, while
                // invoice and pay in the shop depend on the shipping method alone.
                supportsPayPal = account != null && account.SupportsPayPal && sm.SupportsPayPalPayment;
                supportsPayNl = account != null && account.SupportsPayNl && sm.SupportsPayNlPayment;
                supportsCashByDelivery = account != null && sm.SupportsCashByDeliveryPayment;
                supportsInvoice = sm.SupportsInvoicePayment;
                supportsPayInTheShop = sm.SupportsPayInTheShopPayment;
            }

            if (supportsPayPal)
                add(new Option(new ButtonContentContext("S_Views_SelectHomePaymentMethod_PayPal"), HomePaymentMethod.PayPal));

            if (supportsPayNl)
                add(new Option(new ButtonContentContext("S_Views_SelectHomePaymentMethod_PayNl"), HomePaymentMethod.PayNl));

            if (supportsCashByDelivery)
                add(new Option(new ButtonContentContext("S_Views_SelectHomePaymentMethod_CashByDelivery") { Content = account.CashByDeliveryFee > 0 ? account.CashByDeliveryFee.ToString("C") : string.Empty }, HomePaymentMethod.CashByDelivery));

            if (supportsInvoice)
                add(new Option(new ButtonContentContext("S_Views_SelectHomePaymentMethod_Invoice"), HomePaymentMethod.Invoice));

            // Pay in the shop is also added when no other method is available, so the list is
            // never empty. For example, a shipping method that allows neither invoice nor the
            // shop, with no account loaded, still yields pay in the shop.
            var somePaymentMethodIsAvailable = supportsPayPal || supportsCashByDelivery || supportsInvoice || supportsPayNl;
            if (supportsPayInTheShop || !somePaymentMethodIsAvailable)
                add(new Option(new ButtonContentContext("S_Views_SelectHomePaymentMethod_PayInTheShop"), HomePaymentMethod.PayInTheShop));
        }

        protected override bool Display()
        {
            // Display is true only when IsVeryHomeClient is set and the order is being processed
            // now, as chosen in SelectIfSaveForLaterOrProcessNowViewStep.
            return DiLandApp.Core.SystemSettings.IsVeryHomeClient && ViewNavigator.ViewState.ProcessOrderAtEnd;
        }

        protected override void SelectOption(object argument)
        {
            var account = DiLandApp.Core.AccountAndCustomerInformation;
            HomePaymentMethod method = (HomePaymentMethod)argument;

            var viewState = ViewNavigator.ViewState;
            // The method is stored before the branch, so the online-payment task also finds it on
            // the order.
            viewState.Order.HomePaymentMethod = method;

            if (method == HomePaymentMethod.PayPal || method == HomePaymentMethod.PayNl)
            {
                ViewNavigator.StartTask(new PayPalViewTask(method));
            }
            else
            {
                if (method == HomePaymentMethod.CashByDelivery)
                    viewState.HomePaymentFee = account.CashByDeliveryFee;

                ViewNavigator.ActivateNextView();
            }    
        }
    }
}
