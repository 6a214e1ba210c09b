/*
 * Warns that the biometric licence is not active and offers one Continue operation, which just
 * moves on. The next button is hidden, so that operation is the only way forward.
 */
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Collections.Generic;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class DisplayBioLicenseWarningViewStep : NextOperationViewStep
	{
        public DisplayBioLicenseWarningViewStep()
		{
			Title = "S_Views_VerifyApplicationActivation_Title";
			DisplayButtonBar = true;
			ForceHideActivateNextViewButton = true;
		}

		protected override bool ShowCommonOperations
		{
			get { return false; }
        }

        protected override bool Display()
        {
            // Shown only on an AlviVik system without a biometric licence, often after
            // auto-activation failed.
            if (DiLandApp.Core.SystemSettings.IsAlviVik && !DiLandApp.Core.IsBioLicensed) return true;
            
            return false;
        }

		protected override string GetMessage()
		{
            // This message is a literal English text, while the title and the item label are
            // resource keys.
            return "Biometric license is not active!";
		}

		protected override IEnumerable<NextOperationItem> GetNextOperationItems()
		{
            yield return new NextOperationItem("S_Texts_Continue", Continue);
		}

        private void Continue()
        {
            ViewNavigator.ActivateNextView();
        }
	}
}
