using System.Windows;
using ValnoRa.ZenmeNix.WindowsApp;
using ValnoRa.ZenmeNix.WindowsApp.Licensing;
using ValnoRa.ZenmeNix.WindowsApp.Utils;

namespace ValnoRa.ZenmeNix.OrderCreation.Navigation.ViewSteps
{
    internal class SerialNumberViewStep : InputValueViewStep
    {
        public SerialNumberViewStep()
        {
            Title = "S_Views_SerialNumber_Title";
        }

        /// <summary>
        /// Skipped when a hardware key is connected or the software is already activated.
        /// </summary>
        protected override bool Display()
        {
            if (HardwareKeyUtils.IsHardwareKeyConnected())
            {
                return false;
            }

            if (!ViewNavigator.ViewState.IsSoftwareActivated)
            {
                string serialNumber = ZenmeNixApp.Core.LicenseSettings.SerialNumber;
                // Otherwise shown only if the system requires a serial number and the stored one
                // is not valid.
                return ZenmeNixApp.Core.SystemSettings.RequiresSerialNumber && !ZenmeNixActivationHelper.IsValidSerialNumber(serialNumber);
            }

            return false;
        }

        protected override string GetHeader()
        {
            return "S_Views_SerialNumber_Header";
        }

        /// <summary>
        /// Returning false keeps the step open after the message is shown. A valid value is stored.
        /// </summary>
        protected override bool OnInputValue(DependencyObject owner, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                ViewUtils.DisplayMessage(owner, "S_Views_SerialNumber_SerialNumberIsMissing");
                return false;
            }

            if (!ZenmeNixActivationHelper.IsValidSerialNumber(value))
            {
                ViewUtils.DisplayMessage(owner, "S_Views_SerialNumber_SerialNumberIsNotValid");
                return false;
            }

            ZenmeNixApp.Core.LicenseSettings.SerialNumber = value;

            return true;
        }
    }
}
