/*
 * Shows a warning step only when the software is not activated and the stored activation code is
 * on a list of known invalid codes. Each check in HasInvalidActivationCode can end the test early
 * with false, and Display passes the result straight to the navigator.
 */
using System;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class DisplayInvalidActivationMessageViewStep : NextOperationViewStep
    {
        public DisplayInvalidActivationMessageViewStep()
        {
            // Turns on the button bar for this step; no next-operation items are supplied here.
            DisplayButtonBar = true;
        }

        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        protected override bool Display()
        {
            return HasInvalidActivationCode();
        }

        protected override string GetMessage()
        {
            return "S_Views_InvalidActivation_Message";
        }

        /// <summary>
        /// The raw activation code is never compared. Its hash is looked up in the hashed list, so
        /// the list only has to hold hashes.
        /// </summary>
        private bool HasInvalidActivationCode()
        {
            // An activated installation never shows the warning, whatever code is stored.
            if (ViewNavigator.ViewState.IsSoftwareActivated)
                return false;
        
            string activationCode = DiLandApp.Core.LicenseSettings.ActivationCode;
            // A missing or empty code counts as "not invalid", so this step is skipped before any
            // hashing is done.
            if (StringUtils.IsNullOrEmpty(activationCode)) return false;
            if (CommonUtils.GetHashedInvalidActs(DiLandApp.Core.Logger).Contains(activationCode.Hash()))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
