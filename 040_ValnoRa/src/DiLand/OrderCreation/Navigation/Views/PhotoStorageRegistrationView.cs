/*
 * Registration step for local photo storage. Confirm checks that a user name is entered and that
 * the password and its confirmation are both filled in and match. It also checks that no folder in
 * the default photo storage directory starts with the name followed by "_". If all checks pass, it
 * writes the name and password into the navigator's shared view state and returns true. Otherwise
 * it focuses the offending field, shows a message and returns false. Confirm and OnFocused use the
 * template parts, so OnApplyTemplate must have run.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.Base.ComponentModel;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Utils;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;
using DevExpress.Data;
using ValnoRa.DiLand.WindowsApp.Windows;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using DevExpress.Xpo.DB;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views {
    public class PhotoStorageRegistrationView : OrderViewBase, IConfirmable {

        private PasswordBox passwordBox;

        private PasswordBox confirmedPasswordBox;

        private TextBox userNameTextBox;

        static PhotoStorageRegistrationView() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PhotoStorageRegistrationView), new FrameworkPropertyMetadata(typeof(PhotoStorageRegistrationView)));
        }

        public bool Confirm() {

            if (string.IsNullOrEmpty(this.userNameTextBox.Text)) {
                this.userNameTextBox.Focus();
                ViewUtils.DisplayMessage(this, "Il nome utente non è stato inserito!");
            } else if (string.IsNullOrEmpty(this.passwordBox.Password) || string.IsNullOrEmpty(this.confirmedPasswordBox.Password) || !this.passwordBox.Password.Equals(this.confirmedPasswordBox.Password, StringComparison.OrdinalIgnoreCase)) {
                this.passwordBox.Focus();
                ViewUtils.DisplayMessage(this, "La password non è stata inserita o confermata correttamente!");
            } else if (DiLandApp.Core.FileSystemEntries.DefaultLocalPhotoStorageDirectory.GetDirectories("*").Any((DirectoryInfoEx d) => d.Name.StartsWith(this.userNameTextBox.Text + "_", StringComparison.OrdinalIgnoreCase))) {
                this.userNameTextBox.Focus();
                ViewUtils.DisplayMessage(this, "Il nome utente è già stato utilizzato!");
            } else {
                // Only stores the credentials for later steps. This step creates no folder.
                OrderViewState viewState = ViewNavigator.ViewState;
                viewState.PhotoStorageUserName = this.userNameTextBox.Text;
                viewState.PhotostoragePassword = this.passwordBox.Password;
                return true;
            }

            return false;
        }

        public override void OnFocused() {
            base.OnFocused();

            this.userNameTextBox.Focus();
        }

        public override void OnApplyTemplate() {

            base.OnApplyTemplate();

            this.userNameTextBox = (TextBox)this.GetTemplateChild("PART_UserNameTextBox");
            this.passwordBox = (PasswordBox)this.GetTemplateChild("PART_PasswordBox");
            this.confirmedPasswordBox = (PasswordBox)this.GetTemplateChild("PART_ConfirmedPasswordBox");

        }
    }
}
