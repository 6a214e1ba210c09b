/*
 * Activates the software from a sticker serial number that the user types in. The value is checked
 * locally first. It is then sent to the online activation service together with the computer code,
 * the product key and a hardware description. The returned activation code is verified and saved.
 * The navigator moves on only from the callback of the success message.
 */
using System.Windows;
using System.Xml.Linq;
using ValnoRa.Base.Licensing;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.DiLand.WebReferences.ActivationServiceProxy;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Utils;
using MessageBox=System.Windows.MessageBox;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class InputActivationStickerViewStep : InputValueViewStep
    {
        public InputActivationStickerViewStep()
        {
            Title = "S_Views_InputActivationSticker_Title";
        }

        protected override string GetHeader()
        {
            return "S_Views_InputActivationSticker_Header";
        }

        /// <summary>
        /// Returns false on every path. Moving forward happens only in the success message's
        /// callback, never through this return value.
        /// </summary>
        protected override bool OnInputValue(DependencyObject owner, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                ViewUtils.DisplayMessage(owner, "S_Views_SerialNumber_SerialNumberIsMissing");

                return false;
            }

            // Stops before any service call when there is no internet connection; the OK callback
            // does nothing.
            if (!NetUtils.CheckForInternetConnection())
            {
                ViewUtils.ShowMessage(owner, "S_Messages_InternetConnectionIsRequired", MessageBoxButton.OK,
                                      x => { });
                return false;
            }
            LicenseManager licenseManager = DiLandApp.Core.CreateLicenseManager();
            Proxies proxies = DiLandApp.Core.GetProxies();

            // HardwareDetails is the machine element written as XML on one line with no
            // indentation, because SaveOptions.DisableFormatting is used.
            ActivateStickerResult activateStickerResult = proxies.ActivationService.ActivateSticker(new ActivateStickerParams
                                                                                                         {
                                                                                                             CustomerCode = licenseManager.GetComputerCode(),
                                                                                                             ProductCode = DiLandApp.Core.SystemSettings.ActivationProductKey,
                                                                                                             SerialNumber = value,
                                                                                                             HardwareDetails = ActivationStickerUseUtils.GetMachineElement().ToString(SaveOptions.DisableFormatting),

                                                                                                         });
            // A non-empty error message from the service is shown to the user as is, and nothing
            // is saved.
            if (!string.IsNullOrEmpty(activateStickerResult.ErrorMessage))
            {
                ViewUtils.ShowMessage(owner, activateStickerResult.ErrorMessage, MessageBoxButton.OK, x => { });
                return false;
            }
            // The sticker number is written to the license settings and saved only after the
            // returned code passes verification. A rejected code leaves the stored sticker
            // unchanged.
            if (DiLandApp.Core.VerifyAndSaveActivationCode(activateStickerResult.ActivationCode))
            {
                DiLandApp.Core.LicenseSettings.ActivationSticker = value;
                DiLandApp.Core.LicenseSettings.Save();
                ViewUtils.ShowMessage(owner, "S_Messages_ActivationSucceeded", MessageBoxButton.OK, x => ViewNavigator.ActivateNextView());
            }
            else
            {
                ViewUtils.DisplayMessage(owner, "S_Messages_LicenseCodeIsNotValid");
            }
            return false;
        }
    }
}
