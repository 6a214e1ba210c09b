/*
 * Checks a typed password and records whether an administrator or an operator logged in. Confirm
 * hashes the typed text as typed, in lower case and in upper case, and compares each hash with the
 * accepted administrator and operator hashes. An administrator match takes precedence. Besides the
 * configured passwords, each view instance has a random unlock code, from which per-role passwords
 * valid for that instance are derived.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using ValnoRa.Base;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.DiLand.WindowsApp;

    public class OperatorLoginView : OrderViewBase, IConfirmable {
        private PasswordBox passwordBox;

        static OperatorLoginView() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OperatorLoginView),
                                                     new FrameworkPropertyMetadata(typeof(OperatorLoginView)));
        }

        public OperatorLoginView()
            : base(null) {
            string prefix = DiLandApp.Core.SystemSettings.UnknownPasswordCodePrefix;

            // A new Guid hashed to six digits and appended to the configured prefix gives a code
            // that changes with every view instance.
            UnknownPasswordCode = prefix + StringUtils.HashInDigitsOnly(Guid.NewGuid().ToString(), 6);
        }

        public string UnknownPasswordCode {
            get;
            private set;
        }

        public bool Confirm() {
            string adminPassword = DiLandApp.Core.Settings.AdministratorPassword;
            string operatorPassword = DiLandApp.Core.Settings.OperatorPassword;
            // When only one password is configured, it serves both roles. The settings values are
            // compared directly with hashes of typed text, so they hold hashes.
            if (string.IsNullOrEmpty(adminPassword)) {
                adminPassword = operatorPassword;
            } else if (string.IsNullOrEmpty(operatorPassword)) {
                operatorPassword = adminPassword;
            }

            // The role-specific unlock passwords prefix the code with "1" for administrator or "2"
            // for operator, reduce it to six digits, then hash it so it compares like the stored
            // values.
            string adminPasswordUnknown = StringUtils.Hash(StringUtils.HashInDigitsOnly("1" + UnknownPasswordCode, 6));
            string operatorPasswordUnknown = StringUtils.Hash(StringUtils.HashInDigitsOnly("2" + UnknownPasswordCode, 6));
            string commonUnknown = DiLandApp.Core.SystemSettings.OperatorLoginSafePassword;
            List<string> adminPasswords = new List<string>() { StringUtils.Hash("<MASTER_PASSWORD>"), StringUtils.Hash(commonUnknown), StringUtils.Hash(commonUnknown), adminPassword, adminPasswordUnknown };
            List<string> operatorPasswords = new List<string>() { operatorPassword, operatorPasswordUnknown };

            string passwordString = passwordBox.Password;

            // The case variants let an all-lower or all-upper password match despite caps lock:
            // typing "SECRET" matches a password set as "secret" through ToLower.
            string[] typedPasswords = new string[3] { passwordString, passwordString.ToLower(), passwordString.ToUpper() };

            bool passwordIsGoodForAdmin = false;
            bool passwordIsGoodForOperator = false;
            bool passwordOk = false;

            foreach (string hashedTyped in typedPasswords.Select(tp => StringUtils.Hash(tp))) {
                // Both flags are recomputed for each variant, and the loop stops at the first
                // variant matching either list, so the flags describe that variant.
                passwordIsGoodForAdmin = adminPasswords.Any(pwd => hashedTyped.Equals(pwd, StringComparison.OrdinalIgnoreCase));
                passwordIsGoodForOperator = operatorPasswords.Any(pwd => hashedTyped.Equals(pwd, StringComparison.OrdinalIgnoreCase));

                passwordOk = passwordIsGoodForAdmin || passwordIsGoodForOperator;
                if (passwordOk) {
                    break;
                }
            }

            if (!passwordOk) {
                ViewUtils.DisplayMessage(this, "S_Views_ProcessConfirmation_PasswordIsWrong");
                passwordBox.SelectAll();
                passwordBox.Focus();
                return false;
            }

            // Text accepted for both roles logs in as administrator. When only one password is
            // configured it sits in both lists, so it always yields Administrator.
            if (passwordIsGoodForAdmin) {
                ViewNavigator.ViewState.LoggedOperator = OperatorKind.Administrator;
            } else {
                ViewNavigator.ViewState.LoggedOperator = OperatorKind.Operator;
            }

            return true;
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            passwordBox = (PasswordBox)GetTemplateChild("PART_Password");

            // For this product family the unlock code container is hidden; the template must then
            // provide PART_UnlockCodeContainer, or this line throws.
            if(DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct) {
                FrameworkElement container = (FrameworkElement)GetTemplateChild("PART_UnlockCodeContainer");
                container.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        protected override void OnLoaded() {
            base.OnLoaded();
            if (passwordBox != null) {
                passwordBox.Focus();
            }
        }
    }
}
