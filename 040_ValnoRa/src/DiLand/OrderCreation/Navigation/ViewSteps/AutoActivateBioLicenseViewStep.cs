/*
 * Activates a biometric licence automatically. Display admits the step only on an AlviVik system
 * that has an activation sticker and no biometric licence yet. OnExecute then sends the sticker
 * and the computer code to the activation service, stores any licence code that comes back,
 * activates a code locally and asks for a restart. ShouldAutoActivateBioLicenseBecauseHardwareKey
 * runs the same Display test on a fresh instance, and only when a hardware key is connected.
 */
using System;

using ValnoRa.Base;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.DiLand.WebReferences.ActivationServiceProxy;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Helpers;
using ValnoRa.DiLand.WindowsApp.Utils;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class AutoActivateBioLicenseViewStep : ExecuteRelayJobViewStep
    {
        protected override bool IgnoreExceptions
		{
			get { return true; }
		}

        /// <summary>
        /// Runs only on an AlviVik system that has a sticker but is not yet biometrically licensed.
        /// </summary>
        protected override bool Display()
        {
            if (!DiLandApp.Core.SystemSettings.IsAlviVik) return false;

            if (!StringUtils.HasContent(DiLandApp.Core.LicenseSettings.ActivationSticker)) return false;

            if (DiLandApp.Core.IsBioLicensed) return false;

            return true;
        }

        /// <summary>
        /// True when this step would run while a hardware key is connected: the end user is then
        /// asked first.
        /// </summary>
        internal static bool ShouldAutoActivateBioLicenseBecauseHardwareKey(OrderViewState state)
        {
            return HardwareKeyUtils.IsHardwareKeyConnected() && new AutoActivateBioLicenseViewStep().Display();
        }

        protected override void OnExecute()
        {
            var viewState = ViewNavigator.ViewState;

            var licenseSettings = DiLandApp.Core.LicenseSettings;
            var activationSticker = DiLandApp.Core.LicenseSettings.ActivationSticker;
            var bioLicenseCode = licenseSettings.BioLicenseCode;

            if (StringUtils.HasContent(activationSticker))
            {
                // Only the licence manager's computer code and the sticker are sent. A null reply
                // ends the step before local activation is tried.
                var lm = DiLandApp.Core.CreateLicenseManager();

                var result = ProxyManager.GetProxies().ActivationService.ActivateBioLicense(
                    new ActivateBioLicenseParams
                    {
                        CustomerCode = lm.GetComputerCode(),
                        SerialNumber = activationSticker
                    });
                if (result == null) return;

                // If the reply carries an empty code, the code already stored in the settings is
                // kept and used for local activation below.
                if (StringUtils.HasContent(result.BioLicenseCode))
                {
                    licenseSettings.BioLicenseCode = result.BioLicenseCode;
                    // The code is saved before local activation, so it stays stored even if
                    // activation below throws.
                    licenseSettings.Save();

                    bioLicenseCode = result.BioLicenseCode;
                }
            }

            try
            {
                NLicenseHelper.ActivateBySerialNumber(bioLicenseCode);
                DiLandApp.Core.UpdateIsBioLicensed();

                // This is set only after activation and the licence refresh both succeed; on a
                // failure the error is logged and the flag is left alone.
                ViewNavigator.ViewState.HasToRestartApplicationAfterFirstExecution = true;
            }
            catch (Exception ex)
            {
                DiLandApp.Core.Logger.Error("AutoActivateBioLicenseViewStep", ex);
            }
        }
    }
}
