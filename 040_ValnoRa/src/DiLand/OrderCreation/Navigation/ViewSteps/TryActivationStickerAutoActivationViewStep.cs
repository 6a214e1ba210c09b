/*
 * Tries to activate the software online with the activation sticker stored in the license
 * settings. It runs only while the software is not activated and a sticker is present.
 */
using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.DiLand.WebReferences.ActivationServiceProxy;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Utils;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class TryActivationStickerAutoActivationViewStep : ExecuteRelayJobViewStep
    {
        protected override bool IgnoreExceptions => true;

        protected override bool Display()
        {
            if (this.ViewNavigator.ViewState.IsSoftwareActivated)
            {
                return false;
            }

            if (StringUtils.HasContent(DiLandApp.Core.LicenseSettings.ActivationSticker))
            {
                return true;
            }

            return false;
        }

        protected override void OnExecute()
        {
            string activationSticker = DiLandApp.Core.LicenseSettings.ActivationSticker;
            var lm = DiLandApp.Core.CreateLicenseManager();
            // The sticker is sent as the serial number, together with the computer code, the
            // product key and the machine details as unformatted XML.
            var result = ProxyManager.GetProxies().ActivationService.ActivateSticker(
                new ActivateStickerParams
                {
                    CustomerCode = lm.GetComputerCode(),
                    ProductCode = DiLandApp.Core.SystemSettings.ActivationProductKey,
                    SerialNumber = activationSticker,
                    HardwareDetails = ActivationStickerUseUtils.GetMachineElement().ToString(SaveOptions.DisableFormatting)
                });

            // Only a reply without an error message has its activation code verified and saved.
            // Otherwise nothing changes, so the step runs again while the sticker remains and the
            // software is still not activated.
            if (StringUtils.IsNullOrEmpty(result.ErrorMessage))
            {
                DiLandApp.Core.VerifyAndSaveActivationCode(result.ActivationCode);
            }
        }
    }
}
