using ValnoRa.ZenmeNix.Library.Domain;
using DevExpress.Xpo;
using System;
using System.Linq;
using System.Collections.Generic;
using ValnoRa.ZenmeNix.OrderCreation.Navigation.Views;
using ValnoRa.ZenmeNix.WindowsApp;
using System.Windows.Input;

namespace ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Asks the operator to review order envelopes that went into error in the last seven days.
    /// </summary>
    internal class VerifyOrderEnvelopersInErrorViewStep : NextOperationViewStep
    {
        public VerifyOrderEnvelopersInErrorViewStep()
        {
        }

        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        protected override bool Display()
        {
            // Demo licences never show this prompt.
            if (ZenmeNixApp.Core.LicensedFeatures.Demo)
            {
                return false;
            }

            try
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    // The window is 7 days back from the local time now; older errors are ignored.
                    var dateLimit = DateTime.Now.Subtract(TimeSpan.FromDays(7.0));
                    var orderEnvelopesInError = DomainHelper.GetOrderEnvelopesByStatus(unitOfWork, OrderEnvelopeStatus.Error).Where(x => x.ModifiedOn > dateLimit).ToList();
                    return orderEnvelopesInError.Count > 0;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        protected override string GetMessage()
        {
            return "S_Views_VerifyOrderEnvelopersInError_Message";
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            // These commands pass a string parameter that names the screen to open.
            yield return new NextOperationItem("S_Views_VerifyOrderEnvelopersInError_OpenOrderEnvelopes", () =>
            {
                ApplicationCommands.New.Execute("OrderEnvelopes");
            });

            yield return new NextOperationItem("S_Views_VerifyOrderEnvelopersInError_OpenOrders", () =>
            {
                ApplicationCommands.New.Execute("Orders");
            });

            yield return new NextOperationItem("S_Views_VerifyOrderEnvelopersInError_Continue", () =>
            {
                ViewNavigator.ActivateNextView();
            });
        }
    }
}
