/*
 * Lets the user choose demo mode or activation while the software is not yet activated. Display
 * shows the step only when the software is not activated, no activation code is stored and
 * HardwareKeysDirectory holds no saved key files. One choice moves straight on; the other sets
 * EnterInDemoMode on the view state and then moves on.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Collections.Generic;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ChooseDemoOrApplicationActivationModeViewStep : NextOperationViewStep
    {
        public ChooseDemoOrApplicationActivationModeViewStep()
        {
            Title = "S_Views_VerifyApplicationActivation_Title";
            DisplayButtonBar = true;
            // The next button is forced hidden, so the two operation items are the only ways
            // forward.
            ForceHideActivateNextViewButton = true;
        }

        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        protected override bool Display()
        {
            if (ViewNavigator.ViewState.IsSoftwareActivated) return false;

            bool codeExists = !string.IsNullOrEmpty(DiLandApp.Core.LicenseSettings.ActivationCode);

            if (codeExists) return false;

            bool hardwareKeysFound = DiLandApp.Core.FileSystemEntries.HardwareKeysDirectory.GetFiles("*").Count > 0;
            if (hardwareKeysFound) return false;

            return true;
        }

        protected override BitmapSource GetImage()
        {
            return GetImageHelper.GetImage("Jobs", "CopyPhotos.png");
        }

        protected override string GetMessage()
        {
            return "S_Views_VerifyApplicationActivation_Message";
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            yield return new NextOperationItem("S_Views_VerifyApplicationActivation_EnterInDemoMode", EnterInDemoMode);
            yield return new NextOperationItem("S_Views_VerifyApplicationActivation_EnterInActivationMode", EnterInActivationMode);
        }

        private void EnterInActivationMode()
        {
            // Moves on and leaves EnterInDemoMode as it is.
            ViewNavigator.ActivateNextView();
        }

        private void EnterInDemoMode()
        {
            // The directory is read again at click time, so key copies that appeared after the
            // step was shown still ask for confirmation. Declining keeps the user on this step.
            bool hardwareKeysFound = DiLandApp.Core.FileSystemEntries.HardwareKeysDirectory.GetFiles("*").Count > 0;
            if (hardwareKeysFound)
            {
                var message = ViewNavigator.ViewState.LocManager.GetString("S_Views_VerifyApplicationActivation_EnterInDemoModeWarning");
                if (!DialogUtils.ShowConfirmation(Application.Current.MainWindow, message))
                {
                    return;
                }
            }

            ViewNavigator.ViewState.EnterInDemoMode = true;
            ViewNavigator.ActivateNextView();
        }
    }
}
