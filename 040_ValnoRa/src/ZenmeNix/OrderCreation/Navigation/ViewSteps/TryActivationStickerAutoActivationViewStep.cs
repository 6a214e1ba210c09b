using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.ZenmeNix.WebReferences;
using ValnoRa.ZenmeNix.WebReferences.ActivationServiceProxy;
using ValnoRa.ZenmeNix.WindowsApp;
using ValnoRa.ZenmeNix.WindowsApp.Utils;

namespace ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewSteps
{
    internal class TryActivationStickerAutoActivationViewStep : ExecuteRelayJobViewStep
    {
        /// <summary>
        /// A failed web call or activation does not stop navigation. The kiosk simply stays
        /// unactivated.
        /// </summary>
        protected override bool IgnoreExceptions => true;

        /// <summary>
        /// Runs only while the software is not activated and a sticker code is stored.
        /// </summary>
        protected override bool Display()
        {
            if (this.ViewNavigator.ViewState.IsSoftwareActivated)
            {
                return false;
            }

            if (StringUtils.HasContent(ZenmeNixApp.Core.LicenseSettings.ActivationSticker))
            {
                return true;
            }

            return false;
        }

        protected override void OnExecute()
        {
            string activationSticker = ZenmeNixApp.Core.LicenseSettings.ActivationSticker;
            var lm = ZenmeNixApp.Core.CreateLicenseManager();
            var result = ProxyManager.GetProxies().ActivationService.ActivateSticker(
                new ActivateStickerParams
                {
                    CustomerCode = lm.GetComputerCode(),
                    ProductCode = ZenmeNixApp.Core.SystemSettings.ActivationProductKey,
                    SerialNumber = activationSticker,
                    HardwareDetails = ActivationStickerUseUtils.GetMachineElement().ToString(SaveOptions.DisableFormatting)
                });

            // Only a reply with no error message has its activation code verified and saved.
            if (StringUtils.IsNullOrEmpty(result.ErrorMessage))
            {
                ZenmeNixApp.Core.VerifyAndSaveActivationCode(result.ActivationCode);
            }
        }
    }
}
