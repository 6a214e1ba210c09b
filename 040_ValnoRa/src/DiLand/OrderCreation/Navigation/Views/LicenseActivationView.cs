/*
 * Activates the application license from a typed activation code. Applying the template fills the
 * computer code box from the license manager. Confirm then writes the typed code to a temporary
 * property file and verifies it through a local-file license provider. When the code is valid, it
 * saves the code to the license settings and every hardware key, then moves to the next view after
 * the success message.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views {
    using System.Windows;
    using System.Windows.Controls;
    using ValnoRa.Base;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.Base.Configuration;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Licensing;
    using ValnoRa.DiLand.WindowsApp;
    using ValnoRa.DiLand.WindowsApp.Licensing;
    using ComponentModelColors = System.Windows.SystemColors;
    using DialogUtils = ValnoRa.Base.Utils.DialogUtils;
    using ValnoRa.DiLand.WindowsApp.Utils;

    public class LicenseActivationView : OrderViewBase, IConfirmable {
        private readonly LicenseManager licenseManager;
        private TextBox activationCodeTextBox;
        private TextBox computerCodeTextBox;

        static LicenseActivationView() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LicenseActivationView),
                new FrameworkPropertyMetadata(typeof(LicenseActivationView)));
        }

        public LicenseActivationView()
            : base(null) {
            licenseManager = DiLandApp.Core.CreateLicenseManager();
        }

        /// <summary>
        /// Always returns false, so confirming never advances navigation by itself. On success the
        /// next view is activated from the message box callback; on failure focus goes back to the
        /// code box.
        /// </summary>
        public bool Confirm() {
            using (TemporaryContext temporaryContext = new TemporaryContext()) {
                // The license provider reads the code from a file, so the code is first saved as
                // the ActivationCode property in a file from the temporary context. The using
                // block disposes that context when verification is done.
                FileInfoEx fileInfo = temporaryContext.GetFile(null);

                Props props = new Props();
                props.SetProperty("ActivationCode", activationCodeTextBox.Text);
                props.Save(fileInfo.FullName);

                LocalFileDiLandLicenseProvider licenseProvider = new LocalFileDiLandLicenseProvider(fileInfo.FullName);
                if (licenseManager.VerifyLicenseProvider(licenseProvider)) {
                    DiLandApp.Core.LicenseSettings.ActivationCode = activationCodeTextBox.Text;
                    DiLandApp.Core.LicenseSettings.Save();

                    HardwareKeyUtils.RegisterActivationCodeToAllHardwareKeys(activationCodeTextBox.Text);
                    ViewUtils.ShowMessage(this, "S_Messages_ActivationSucceeded", MessageBoxButton.OK, result => ViewNavigator.ActivateNextView());

                } else {
                    activationCodeTextBox.Focus();
                    ViewUtils.DisplayMessage(this, "S_Messages_LicenseCodeIsNotValid");
                }
            }

            return false;
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            computerCodeTextBox = (TextBox) GetTemplateChild("PART_ComputerCode");
            computerCodeTextBox.Text = licenseManager.GetComputerCode();
            activationCodeTextBox = (TextBox) GetTemplateChild("PART_ActivationCode");
        }

        protected override void OnLoaded() {
            base.OnLoaded();
            // This relies on OnApplyTemplate having run first, since activationCodeTextBox is
            // assigned only there.
            activationCodeTextBox.Focus();
        }
    }
}
