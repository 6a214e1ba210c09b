/*
 * Asks for a serial number during setup and stores it in the license settings once it passes the
 * DiLandActivationHelper validity check.
 */
using System.Windows;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Licensing;
using ValnoRa.DiLand.WindowsApp.Utils;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SerialNumberViewStep : InputValueViewStep
    {
        public SerialNumberViewStep()
        {
            Title = "S_Views_SerialNumber_Title";
        }

        protected override bool Display()
        {
            // Skipped when a hardware key is connected or the software is already activated.
            // Otherwise it is shown only if the system requires a serial number and the stored one
            // is not valid.
            if (HardwareKeyUtils.IsHardwareKeyConnected())
            {
                return false;
            }

            if (!ViewNavigator.ViewState.IsSoftwareActivated)
            {
                string serialNumber = DiLandApp.Core.LicenseSettings.SerialNumber;
                return DiLandApp.Core.SystemSettings.RequiresSerialNumber && !DiLandActivationHelper.IsValidSerialNumber(serialNumber);
            }

            return false;
        }

        protected override string GetHeader()
        {
            return "S_Views_SerialNumber_Header";
        }

        protected override bool OnInputValue(DependencyObject owner, string value)
        {
            // Empty or invalid input shows a message and returns false, and the stored serial
            // number is left unchanged.
            if (string.IsNullOrEmpty(value))
            {
                ViewUtils.DisplayMessage(owner, "S_Views_SerialNumber_SerialNumberIsMissing");
                return false;
            }

            if (!DiLandActivationHelper.IsValidSerialNumber(value))
            {
                ViewUtils.DisplayMessage(owner, "S_Views_SerialNumber_SerialNumberIsNotValid");
                return false;
            }

            DiLandApp.Core.LicenseSettings.SerialNumber = value;

            return true;
        }
    }
}
