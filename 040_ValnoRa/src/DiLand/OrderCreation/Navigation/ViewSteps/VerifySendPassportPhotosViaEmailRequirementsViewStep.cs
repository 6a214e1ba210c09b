/*
 * Checks the requirements for emailing passport photos. A missing internet connection, then an
 * expired updates date, each returns a message that makes the blocking step appear; returning null
 * lets the step be skipped.
 */
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using System;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class VerifySendPassportPhotosViaEmailRequirementsViewStep : VerifyRequirementsViewStep
    {
        protected override string GetMessage()
        {
            if (!NetUtils.CheckForInternetConnection())
            {
                return "S_Messages_InternetConnectionIsRequired";
            }
            // An expiration date equal to today still passes, since only earlier dates fail.
            if (DiLandApp.Core.Features.UpdatesExpirationDate < DateTime.Today)
            {
                return "S_Messages_ActiveUpdatesExpirationDateIsRequired";
            }

            return null;
        }
    }
}
