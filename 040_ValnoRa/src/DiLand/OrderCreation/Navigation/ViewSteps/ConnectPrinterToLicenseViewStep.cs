/*
 * Asks for the printer to be linked to the licence when its Ixvono serial number is required but
 * not found. The step never shows while a hardware key is connected.
 */
using System.Windows;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Licensing;
using ValnoRa.DiLand.WindowsApp.Utils;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal class ConnectPrinterToLicenseViewStep : OrderViewStep
	{
        private readonly bool verifyPresenceOnly;

		public ConnectPrinterToLicenseViewStep(bool verifyPresenceOnly = false)
		{
			Title = "S_Views_ConnectPrinterToLicense_Title";
            this.verifyPresenceOnly = verifyPresenceOnly;
		}

		protected override bool Display()
		{
            if (HardwareKeyUtils.IsHardwareKeyConnected()) return false;

            var ixvonoSerialNumber = DiLandApp.Core.LicenseSettings.IxvonoSerialNumber;
            var isIxvonoSerialNumberPresent = !string.IsNullOrEmpty(ixvonoSerialNumber);

		    // In presence-only mode a missing serial skips the step. In the normal mode a missing
		    // serial still goes on to the requirement and existence checks.
		    if (verifyPresenceOnly && !isIxvonoSerialNumberPresent) return false;
            
		    var isIxvonoSerialNumberRequired = IsIxvonoSerialNumberRequired();
            if (!isIxvonoSerialNumberRequired) return false;

		    var isIxvonoSerialNumberValid = IxvonoHelper.ExistsSerialNumber(ixvonoSerialNumber);
			return !isIxvonoSerialNumberValid;
		}

		private bool IsIxvonoSerialNumberRequired()
		{
			var systemSettings = DiLandApp.Core.SystemSettings;
			// The serial is required when the system settings demand it, or when a non-empty
			// licence serial number is one that DiLandActivationHelper marks as needing it.
			if (systemSettings.RequiresIxvonoSerialNumber)
			{
				return true;
			}

			var licenseSerialNumber = DiLandApp.Core.LicenseSettings.SerialNumber;
			return !string.IsNullOrEmpty(licenseSerialNumber) && DiLandActivationHelper.IsIxvonoSerialNumberRequired(licenseSerialNumber);
		}

		protected override FrameworkElement GetOrderContent()
		{
			return new ConnectPrinterToLicenseView();
		}
	}
}
