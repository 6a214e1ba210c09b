/*
 * During pass-through, queries printers for each configured output profile kind, Ixvono first and
 * then Citizen. The step is flagged to show when either helper reports its CspStat API as blocked,
 * or when any exception occurs. When shown, it offers only a Continue action. PassThrough must run
 * before Display, and the flag is never reset.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class VerifyIfTheSystemMustBeRestartedViewStep : NextOperationViewStep
    {
        private bool hasToDisplay;

        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        public override void PassThrough()
        {
            base.PassThrough();

            try
            {
                if (DomainHelper.AnyOutputProfile<IxvonoOutputProfile>())
                {
                    // The returned printers are not used. The blocked flag is read right after the
                    // query.
                    IxvonoHelper.GetPrinters(IxvonoPrinterType.All);
                    if (IxvonoHelper.IsCspStatApiBlocked)
                    {
                        this.hasToDisplay = true;
                    }
                }

                if (DomainHelper.AnyOutputProfile<CitizenOutputProfile>())
                {
                    CitizenHelper.GetPrinters(CitizenPrinterType.All);
                    if (CitizenHelper.IsCspStatApiBlocked)
                    {
                        this.hasToDisplay = true;
                    }
                }
            }
            catch
            {
                // An exception in the Ixvono query also skips the Citizen check, since both share
                // this single catch.
                this.hasToDisplay = true;
            }
        }

        protected override bool Display()
        {
            return this.hasToDisplay;
        }

        protected override string GetMessage()
        {
            return "S_Views_VerifyIfTheSystemMustBeRestarted_Message";
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            // Continue only advances to the next view. No restart action is offered here.
            yield return new NextOperationItem("S_Texts_Continue", this.ViewNavigator.ActivateNextView);
        }
    }
}
